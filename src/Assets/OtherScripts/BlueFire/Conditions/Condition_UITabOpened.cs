/*
 * Checks whether a chosen tablet tab is open by reading a UI element from the tablet's tutorial
 * interactions. The tasks tab counts as open when the first MultiImageButton found in its
 * children, inactive ones included, is itself active. The operations, map and weather tabs count
 * as open when their Toggle is on. The found component is kept in one field after the first
 * successful lookup.
 */
using JalroRen.Player;
using UnityEngine;

namespace JalroRen.Conditions
{
    public class Condition_UITabOpened : Condition
    {
        [SerializeField]
        private TabletTutorialInteractions.TabletInteractionType tab;

        /// <summary>
        /// Shared by all cases; since each instance reads a single tab setting, it holds the
        /// component that case looks up.
        /// </summary>
        private Object cachedObject = null;

        public override bool Check()
        {
            switch (tab)
            {
                case TabletTutorialInteractions.TabletInteractionType.TasksTab:
                    {
                        // GetInteraction must return a GameObject; any other result falls through
                        // to break and false.
                        if (PlayerManager.GetInstance().GetTablet().GetTabletTutorialInteractions().GetInteraction(tab) is GameObject obj)
                        {
                            // The lookup runs only while the cache is empty, so a button that is
                            // not found is searched for again on later calls.
                            if (cachedObject == null)
                            {
                                cachedObject = obj.GetComponentInChildren<MultiImageButton>(true);
                            }

                            return cachedObject != null && (cachedObject as MultiImageButton).gameObject.activeSelf;
                        }

                        break;
                    }
                case TabletTutorialInteractions.TabletInteractionType.OperationsTab:
                    {
                        if (PlayerManager.GetInstance().GetTablet().GetTabletTutorialInteractions().GetInteraction(tab) is GameObject obj)
                        {
                            if (cachedObject == null)
                            {
                                // Toggle-based tabs read isOn, so a tab counts as open exactly
                                // while its toggle is selected.
                                cachedObject = obj.GetComponent<UnityEngine.UI.Toggle>();
                            }

                            return cachedObject != null && (cachedObject as UnityEngine.UI.Toggle).isOn;
                        }

                        break;
                    }
                case TabletTutorialInteractions.TabletInteractionType.MapTab:
                    {
                        if (PlayerManager.GetInstance().GetTablet().GetTabletTutorialInteractions().GetInteraction(tab) is GameObject obj)
                        {
                            if (cachedObject == null)
                            {
                                cachedObject = obj.GetComponent<UnityEngine.UI.Toggle>();
                            }

                            return cachedObject != null && (cachedObject as UnityEngine.UI.Toggle).isOn;
                        }

                        break;
                    }
                case TabletTutorialInteractions.TabletInteractionType.WeatherTab:
                    {
                        if (PlayerManager.GetInstance().GetTablet().GetTabletTutorialInteractions().GetInteraction(tab) is GameObject obj)
                        {
                            if (cachedObject == null)
                            {
                                cachedObject = obj.GetComponent<UnityEngine.UI.Toggle>();
                            }

                            return cachedObject != null && (cachedObject as UnityEngine.UI.Toggle).isOn;
                        }

                        break;
                    }

                default:
                    // Tab types without a case here always report false.
                    break;
            }

            return false;
        }
    }
}
