/*
 * Builds a physics cable as a chain of capsule sections joined by ConfigurableJoints, laid from
 * the pull-out end toward the root. Initialize creates a parent object, spawns enough sections to
 * cover the starting distance, and registers SectionBreakCheck. LateUpdate then runs that check
 * every refreshRate + 1 frames. When the joint force near the root end exceeds the threshold, a
 * new heavy section is spawned at the root, lengthening the cable. Each new section also adds or
 * updates nodes on the spline renderer so the visual line follows the chain.
 */
using System.Collections.Generic;
using UnityEngine;

public class CableBuilder : MonoBehaviour
{
    [Header("Settings: ")]

    [SerializeField] [Tooltip("The torque on the last capsule needed to spawn next one.")] private float spawnTorqueThreshold = 100;

    public uint splineResolution = 3;

    public uint refreshRate = 30;

    public CableSection pullOutTransform;
    public CableSection rootTransform;

    [SerializeField] private CableSection sectionPrefab;

    [SerializeField] private CableSection firstSectionPrefab;

    private List<CableSection> sections = new List<CableSection>();


    [Header("Rendering: ")]
    public Splines.Spline shapeRenderer; //used for rendering point-to-point visual connections

    private OnCableUpdate onCableUpdate;
    private delegate bool OnCableUpdate();
    private enum ShapeRendererOperation { Add, Insert, Swap, Update }
    private bool initialized;

    private GameObject splineParent;

    [Header("Debug: ")] public bool playOnAwake;

    private int frames;

    private void OnEnable()
    {
        if (playOnAwake)
            Initialize();


    }

    private void OnDisable()
    {
        // Disabling resets the builder fully, including the renderer nodes and the spawned
        // sections, so a later Initialize starts from scratch.
        initialized = false;
        onCableUpdate -= SectionBreakCheck;
        shapeRenderer.Clear();
        DestroySections();
    }

    public void Initialize()
    {
        // Every section is created under this object so that DestroySections can remove the whole
        // chain at once.
        splineParent = new("Chain");
        splineParent.transform.SetParent(transform);
        splineParent.transform.localPosition = Vector3.zero;

        SpawnInitialSections();
        onCableUpdate += SectionBreakCheck;

        initialized = true;
    }

    public void Destroy()
    {
        OnDisable();
    }

    private void LateUpdate()
    {
        if (!initialized)
            return;

        // frames resets to 0 and is then incremented to 1, so with refreshRate 30 the check runs
        // once every 31 LateUpdate calls.
        if (frames > refreshRate)
        {
            onCableUpdate?.Invoke();
            frames = 0;
        }

        frames++;
    }

    private void SpawnInitialSections()
    {
        //We cache distance form root to end as prefab size can differ
        int initialSpawnAmount = Mathf.RoundToInt(Vector3.Distance(pullOutTransform.transform.position, rootTransform.transform.position) / sectionPrefab.GetSize());
        
        // The first section attaches to the pull-out end and sits at index 0, which the loop uses
        // as the first attachment.
        SetupNewSection(pullOutTransform, false, firstSectionPrefab);

        // Example: a distance of 5 with section size 0.5 rounds to 10, giving the first section
        // plus 9 more. Only the last of these, at i = 9, keeps its position frozen as the anchor
        // toward the root. With a count of 1 or less, only the first section is made.
        for(int i = 1; i < initialSpawnAmount; i++)
            SetupNewSection(sections[i - 1], false, sectionPrefab).ToggleMovement(!(i == initialSpawnAmount - 1));        
    }

    private CableSection SetupNewSection(CableSection attachTo, bool alignToRoot, CableSection prefab)
    {
        // The static end stays frozen through ToggleFreeze, so only ordinary sections are released
        // to move here.
        if (!(attachTo is CableStaticSection))
            attachTo.ToggleMovement(true);

        Vector3 spawnPos = Vector3.zero;
        Quaternion spawnRot = attachTo.transform.rotation;

        if (alignToRoot)
        {
            attachTo.ToggleMovement(false);
            
            // In root-aligned growth, the previous section is pushed back by one prefab length so
            // the new section can take the root position.
            attachTo.transform.position = attachTo.transform.position + -attachTo.transform.forward * prefab.GetSize();
            
            spawnPos = rootTransform.transform.position;
        }
        else
        {
            Vector3 dir = attachTo.transform.position - rootTransform.transform.position;
            // Otherwise the new section is placed one prefab length further along the line from
            // the previous section toward the root.
            spawnPos = attachTo.transform.position - dir.normalized * prefab.GetSize();
        }

        CableSection newSection = Instantiate(prefab, spawnPos, spawnRot, splineParent.transform);
        newSection.Joint.connectedBody = attachTo.RB;
        newSection.ToggleMovement(false);
        // Sections are listed in spawn order, so sections[^1] is always the one nearest the root.
        sections.Add(newSection);

        if (alignToRoot)
        {
            attachTo.ToggleMovement(true);
            // The previous root-end section takes normal prefab mass once it stops being the
            // anchor.
            attachTo.GiveMass(prefab.GetMass());
            
            newSection.GiveMass(1000); //Top section must always stay very heavy
        }
        else
            newSection.transform.LookAt(rootTransform.transform);
        
        // A node is added every splineResolution sections once the renderer has at least two
        // nodes. The very first section adds two nodes, a start and a moving end, and other cases
        // move the last node to the newest section.
        if (sections.IndexOf(newSection) % splineResolution == 0 && shapeRenderer.nodes.Count > 1)
            UpdateShapeRenderer(newSection, ShapeRendererOperation.Add);
        else if (sections.Count == 1)
        {
            UpdateShapeRenderer(newSection, ShapeRendererOperation.Add);
            UpdateShapeRenderer(newSection, ShapeRendererOperation.Add);
        }
        else if (sections.Count - 1u % splineResolution == 0)
            UpdateShapeRenderer(newSection, ShapeRendererOperation.Swap);
        else
            UpdateShapeRenderer(newSection, ShapeRendererOperation.Update);

        return newSection;
    }
    private bool SectionBreakCheck()
    {
        // Reads the joint force of the second-to-last section, or index 0 when only one exists;
        // exceeding spawnTorqueThreshold grows the cable by one section.
        if (sections[Mathf.Max(0, sections.Count - 2)].Joint.currentForce.magnitude > spawnTorqueThreshold)
        {
            SetupNewSection(sections[^1], true, sectionPrefab);
            
            return true;
        }

        return false;     
    }

    private void UpdateShapeRenderer(CableSection sec, ShapeRendererOperation operation)
    {
        switch (operation)
        {
            case ShapeRendererOperation.Add:
                shapeRenderer.AddNode(new(sec.transform));
                break;

            case ShapeRendererOperation.Insert:
                shapeRenderer.InsertNode(shapeRenderer.nodes.Count - 1, new(sec.transform));
                break;

            case ShapeRendererOperation.Swap:
                shapeRenderer.SwapNode(shapeRenderer.nodes.Count - 1, new(sec.transform));
                break;

            case ShapeRendererOperation.Update:
                shapeRenderer.UpdateNode(shapeRenderer.nodes.Count - 1, new(sec.transform));
                break;
        }
    }
    private void DestroySections()
    {
        // Destroying the parent removes every section object, and the list is cleared so that no
        // destroyed references remain.
        if(splineParent != null)
            Destroy(splineParent);

        sections.Clear();
    }
}
