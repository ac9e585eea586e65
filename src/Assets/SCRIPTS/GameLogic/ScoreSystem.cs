/*
 * Tracks a scenario's score and countdown timer. Scores live in a list of OperationScore entries,
 * each built from an inspector-configured OperationScoreData and holding one ActionScore per
 * configured action, and the total is the sum of each operation's clamped points. Awake builds the
 * difficulty lookup and adds the Default operation, which the ...ToDefault methods write to. Every
 * score change goes through ChangeScore: offline it raises ScoreChanged directly, while in
 * multiplayer only the server broadcasts the value and each client raises ScoreChanged when the
 * broadcast arrives. Once StartTime is called, the timer counts timeLeft down each frame and shows
 * a failure screen when it runs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FishNet.Broadcast;
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Client;
using FishNet.Object;
using FishNet.Transporting;
using JalroRen.Scenarios;
using PlayerController;

/// <summary>
/// Scene singleton: Instance is the last ScoreSystem to run Awake, and OperationScore reads its
/// configuration through it.
/// </summary>
public class ScoreSystem : MonoBehaviour
{
    /// <summary>
    /// Inspector list of difficulty-to-multiplier pairs that Awake copies into the dictionary
    /// below, so each difficulty may appear only once because Dictionary.Add throws on a duplicate
    /// key.
    /// </summary>
    [SerializeField] List<DifficultyMultiplier> difficultyMultipliers = new List<DifficultyMultiplier>();
    Dictionary<Enums.Difficulty, float> difficultyMultipliersDictionary = new Dictionary<Enums.Difficulty, float>();

    /// <summary>
    /// Operation definitions looked up by name, where the first entry with a matching name wins.
    /// </summary>
    [SerializeField] List<OperationScoreData> operationScoreDatas;
    /// <summary>
    /// Allowed offsets per connectable object, read by OperationScore.AddConnectionPoints through
    /// GetConnectionData.
    /// </summary>
    [SerializeField] List<PlaneConnectionScoreData> planeConnectionScoreDatas;

    public static ScoreSystem Instance { get; private set; }

    /// <summary>
    /// Operations added so far, and Awake always seeds a Default entry.
    /// </summary>
    List<OperationScore> operationScores = new List<OperationScore>();

    Coroutine timeCoroutine;
    /// <summary>
    /// Seconds remaining: raised by AddOperationScore and the setters, lowered each frame by
    /// UpdateTime.
    /// </summary>
    float timeLeft;
    bool timePaused;

    /// <summary>
    /// Starts with an empty handler so raising it needs no null check when nothing has subscribed.
    /// </summary>
    public event Action<int> ScoreChanged = delegate { };

    public float GetDifficultyMultiplier()
    {
        // Throws KeyNotFoundException if the scenario's difficulty has no entry, and gives a
        // result only after Awake has filled the dictionary.
        return difficultyMultipliersDictionary[ScenarioSystem.GetDifficulty()];
    }

    public void SetTimeLeft(int seconds)
    {
        // Replaces the remaining time with a difficulty-scaled value, e.g. 120 seconds at
        // multiplier 1.5 gives 180.
        timeLeft = seconds * GetDifficultyMultiplier();
    }

    public void AddTimeLeft(int seconds)
    {
        // Unlike SetTimeLeft, the added seconds are not scaled by difficulty.
        timeLeft += seconds;
    }

    private void Awake()
    {
        // Instance must be set before the Default OperationScore is built below, because its
        // constructor reads OperationScoreData through ScoreSystem.Instance.
        Instance = this;

        foreach (DifficultyMultiplier multiplier in difficultyMultipliers)
        {
            difficultyMultipliersDictionary.Add(multiplier.GetDifficulty(), multiplier.GetMultiplier());
        }

        // Runs after the dictionary is filled because AddOperationScore asks the new operation for
        // its time, which applies the difficulty multiplier.
        AddOperationScore(new OperationScore(Enums.ScoreSystemOperation.Default));
    }

    private void Start()
    {
        // Every client, host included, listens for the server's score broadcasts, and OnDestroy
        // removes the same handler.
        InstanceFinder.ClientManager.RegisterBroadcast<ScoreMessage>(ClientReceiveScore);
    }

    private void OnDestroy()
    {
        InstanceFinder.ClientManager.UnregisterBroadcast<ScoreMessage>(ClientReceiveScore);
    }

    public void StartTime()
    {
        // If timeLeft is already zero or below, the loop never runs and the failure screen shows
        // at once.
        timeCoroutine = StartCoroutine(UpdateTime());
    }

    private IEnumerator UpdateTime()
    {
        while (timeLeft > 0)
        {
            // Waits a frame before the first decrement, so each step subtracts the duration of the
            // frame just finished.
            yield return null;

            // While paused the loop keeps yielding, but neither the time nor the timer text
            // changes.
            if (!timePaused)
            {
                timeLeft -= Time.deltaTime;
                JalroRen.UI.UIManager.Instance.UpdateTimeText(timeLeft);
            }
        }

        // Reached once timeLeft drops to zero or below, so the final value can be slightly
        // negative by up to one frame's delta.
        JalroRen.UI.UIManager.Instance.ShowFailedChallengeScreen();
    }

    public float GetTimeLeft()
    {
        return timeLeft;
    }

    /// <summary>
    /// Sums each operation's clamped points, so clamping applies per operation and not to the
    /// total: an operation with base 10, action points +5 and −20 and range 0–100 adds 0 rather
    /// than −5.
    /// </summary>
    public int GetScore()
    {
        int score = 0;

        if (operationScores.Count == 0)
        {
            return score;
        }

        foreach (OperationScore operationScore in operationScores)
        {
            score += operationScore.GetOperationPoints();
        }

        return score;
    }

    /// <summary>
    /// Same per-operation sum, but each operation counts only its base points and positive action
    /// points, e.g. base 10 with +5 and −20 gives 15.
    /// </summary>
    public int GetGainedScore()
    {
        int score = 0;

        if (operationScores.Count == 0)
        {
            return score;
        }

        foreach (OperationScore operationScore in operationScores)
        {
            score += operationScore.GetGainedPoints();
        }

        return score;
    }

    /// <summary>
    /// Counts base points plus only negative action points, e.g. base 10 with +5 and −20 gives −10
    /// before being clamped to the operation's minimum.
    /// </summary>
    public int GetLostedScore()
    {
        int score = 0;

        if (operationScores.Count == 0)
        {
            return score;
        }

        foreach (OperationScore operationScore in operationScores)
        {
            score += operationScore.GetLostedPoints();
        }

        return score;
    }

    /// <summary>
    /// Keeps the best score per scenario and airport in PlayerPrefs under the scenario name
    /// followed by the airport enum's name, and a lower or equal score leaves the stored value as
    /// it is.
    /// </summary>
    public void SaveScore(string scenarioName, EAirportType eAirportType)
    {
        int score = PlayerPrefs.GetInt(scenarioName + eAirportType.ToString(), 0);

        int currentScore = GetScore();

        if (currentScore > score)
            PlayerPrefs.SetInt(scenarioName + eAirportType.ToString(), currentScore);
    }

    /// <summary>
    /// Returns the first operation with that name, or null after logging a warning, in which case
    /// the point-adding methods below skip the update.
    /// </summary>
    public OperationScore GetOperationScore(Enums.ScoreSystemOperation name)
    {
        foreach (OperationScore operationScore in operationScores)
        {
            if (operationScore.Name == name)
                return operationScore;
        }

        Debug.LogWarning("ScoreSystem: Can't find OperationScore with name - " + name);
        return null;
    }

    /// <summary>
    /// Adding an operation both raises the score by its clamped points and extends the timer by its
    /// GetOperationTime value.
    /// </summary>
    public void AddOperationScore(OperationScore operationScore)
    {
        operationScores.Add(operationScore);
        ChangeScore(GetScore());

        timeLeft += operationScore.GetOperationTime();
        // The null-conditional lets this run from Awake before any UI manager exists.
        JalroRen.UI.UIManager.Instance?.UpdateTimeText(timeLeft);
    }

    /// <summary>
    /// Looks up configuration, not earned points, and returns null with a warning when the
    /// operation or the action is not configured.
    /// </summary>
    public ActionScoreData GetActionScoreData(Enums.ScoreSystemOperation operationScore, Enums.ScoreSystemAction name)
    {
        OperationScoreData operationScoreData = GetOperationScoreData(operationScore);

        if (operationScoreData == null)
            return null;

        foreach (ActionScoreData actionScore in operationScoreData.actionScoreDatas)
        {
            if (actionScore.name == name)
                return actionScore;
        }

        Debug.LogWarning("ScoreSystem: Can't find ActionScoreData with name - " + name);
        return null;
    }

    public OperationScoreData GetOperationScoreData(Enums.ScoreSystemOperation name)
    {
        foreach (OperationScoreData operationScore in operationScoreDatas)
        {
            if (operationScore.name == name)
                return operationScore;
        }

        Debug.LogWarning("ScoreSystem: Can't find OperationScoreData with name - " + name);
        return null;
    }

    /// <summary>
    /// Unlike the other lookups, a missing entry returns null without a warning, and
    /// AddConnectionPoints then adds no points.
    /// </summary>
    public PlaneConnectionScoreData GetConnectionData(Enums.AreaObject connectioName)
    {
        if (planeConnectionScoreDatas == null || planeConnectionScoreDatas.Count == 0) return null;

        foreach (PlaneConnectionScoreData connectionData in planeConnectionScoreDatas)
        {
            if (connectionData.objName == connectioName)
                return connectionData;
        }

        return null;
    }

    /// <summary>
    /// Adds an action's configured points, scaled by multiply, to the Default operation and then
    /// publishes the new total.
    /// </summary>
    public void AddActionPointsToDefault(Enums.ScoreSystemAction name, int multiply = 1)
    {
        OperationScore operationScore = GetOperationScore(Enums.ScoreSystemOperation.Default);

        if (operationScore != null)
            operationScore.AddActionPoints(name, multiply);

        ChangeScore(GetScore());

        JalroRen.UI.UIManager.Instance?.UpdateTimeText(timeLeft);
    }

    /// <summary>
    /// Scores how closely the connection point matches the plane's point, stores that on the
    /// Default operation's action, then publishes the new total.
    /// </summary>
    public void AddConnectionPointsToDefault(Enums.ScoreSystemAction actionName, Enums.AreaObject objToConnect, Vector3 plainConPoint, Vector3 connectionPoint)
    {
        OperationScore operationScore = GetOperationScore(Enums.ScoreSystemOperation.Default);

        if (operationScore != null)
            operationScore.AddConnectionPoints(actionName, objToConnect, plainConPoint, connectionPoint);

        ChangeScore(GetScore());

        JalroRen.UI.UIManager.Instance?.UpdateTimeText(timeLeft);
    }

    /// <summary>
    /// The one route for publishing a score: offline it raises ScoreChanged locally, while in
    /// multiplayer a non-server instance does nothing here and waits for the server's broadcast.
    /// </summary>
    private void ChangeScore(int value)
    {
        if(LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            if (InstanceFinder.IsServer)
                ServerSyncScore(value);
        }
        else
        {
            ScoreChanged(value);
        }
        
    }

    [Server]
    private void ServerSyncScore(int value)
    {
        // Checks the server state itself, logging a warning and sending nothing when the server is
        // not running.
        if (!InstanceFinder.IsServer)
        {
            NetworkManager n = InstanceFinder.NetworkManager;
            if (n != null)
                n.LogWarning($"Cannot complete action because server is not active. This may also occur if the object is not yet initialized or if it does not contain a NetworkObject component. This message may be disabled by setting the Logging field in your attribute to LoggingType.Off");
            else
                Debug.LogWarning($"Cannot complete action because server is not active. This may also occur if the object is not yet initialized or if it does not contain a NetworkObject component. This message may be disabled by setting the Logging field in your attribute to LoggingType.Off");
            return;
        }

        ScoreMessage scoreMessage = new ScoreMessage()
        {
            ScoreValue = value,
        };

        // ClientReceiveScore, registered in Start, turns this broadcast into a ScoreChanged event
        // on each receiving client.
        InstanceFinder.ServerManager.Broadcast(scoreMessage, true);
    }

    [Client]
    private void ClientReceiveScore(ScoreMessage scoreMessage)
    {
        // Drops the message with a warning when no client is running.
        if (!InstanceFinder.IsClient)
        {
            NetworkManager n = InstanceFinder.NetworkManager;
            if (n != null)
                n.LogWarning($"Cannot complete action because client is not active. This may also occur if the object is not yet initialized or if it does not contain a NetworkObject component. This message may be disabled by setting the Logging field in your attribute to LoggingType.Off.");
            else
                Debug.LogWarning($"Cannot complete action because client is not active. This may also occur if the object is not yet initialized or if it does not contain a NetworkObject component. This message may be disabled by setting the Logging field in your attribute to LoggingType.Off.");
            return;
        }

        ScoreChanged.Invoke(scoreMessage.ScoreValue);
    }

    /// <summary>
    /// Broadcast payload carrying only the total score.
    /// </summary>
    public struct ScoreMessage : IBroadcast
    {
        public int ScoreValue;
    }
}

/// <summary>
/// Configured points and time for one action inside an operation, where negative points count
/// toward GetLostedPoints.
/// </summary>
[System.Serializable]
public class ActionScoreData
{
    public Enums.ScoreSystemAction name;
    public int points;
    public float time;
}

/// <summary>
/// Per-operation configuration: points is the base added before action points, pointsMin and
/// pointsMax clamp the operation total, time is scaled by difficulty in GetOperationTime, and
/// actionScoreDatas decides which action slots exist.
/// </summary>
[System.Serializable]
public class OperationScoreData
{
    public Enums.ScoreSystemOperation name;
    public int points;
    public int pointsMax;
    public int pointsMin;
    public float time;
    public float timeMax;
    public float timeMin;
    public List<ActionScoreData> actionScoreDatas;
}

/// <summary>
/// Tolerance band for a connection: the x components bound horizontal distance and the y components
/// bound vertical offset, with offsetMin giving full credit and offsetMax none.
/// </summary>
[System.Serializable]
public class PlaneConnectionScoreData
{
    public Enums.AreaObject objName;
    public Vector2 offsetMin;
    public Vector2 offsetMax;
}

/// <summary>
/// Earned points for one operation, with one ActionScore per configured action built in the
/// constructor from ScoreSystem's data.
/// </summary>
[System.Serializable]
public class OperationScore
{
    private OperationScoreData operationScoreData;
    private float time;
    private List<ActionScore> actionScores = new List<ActionScore>();

    /// <summary>
    /// Needs ScoreSystem.Instance to exist, since SetData reads configuration through it.
    /// </summary>
    public OperationScore(Enums.ScoreSystemOperation opScoreName)
    {
        Name = opScoreName;
        SetData();
    }

    public Enums.ScoreSystemOperation Name { get; private set; }

    private void SetData()
    {
        operationScoreData = ScoreSystem.Instance.GetOperationScoreData(Name);

        // With no data or no actions, actionScores stays empty and later point additions return
        // early.
        if (operationScoreData == null || operationScoreData.actionScoreDatas.Count == 0) return;

        foreach (ActionScoreData scoreData in operationScoreData.actionScoreDatas)
        {
            actionScores.Add(new ActionScore(scoreData.name));
        }
    }

    public ActionScoreData GetActionScoreData(Enums.ScoreSystemAction actionName)
    {
        foreach (ActionScoreData actionScore in operationScoreData.actionScoreDatas)
        {
            if (actionScore.name == actionName)
                return actionScore;
        }

        return null;
    }

    /// <summary>
    /// Returns the points of the last matching action, or 0 when none match.
    /// </summary>
    public int GetActionScorePoints(Enums.ScoreSystemAction actionName)
    {
        int pointsValue = 0;

        foreach (ActionScore actionScore in actionScores)
        {
            if (actionScore.Name == actionName)
            {
                pointsValue = actionScore.Points;
            }
        }

        return pointsValue;
    }

    /// <summary>
    /// Adds the configured points times multiply, truncated toward zero: 7 points × 1.5 adds 10,
    /// and −7 × 1.5 adds −10.
    /// </summary>
    public void AddActionPoints(Enums.ScoreSystemAction actionName, float multiply = 1)
    {
        ActionScoreData actionData = GetActionScoreData(actionName);

        if (actionData == null || actionScores.Count == 0) return;

        foreach (ActionScore actionScore in actionScores)
        {
            if (actionScore.Name == actionName)
            {
                actionScore.Points += (int)(actionData.points * multiply);
                // Records the action's time scaled by multiply and by the difficulty multiplier,
                // and leaves ScoreSystem's timeLeft unchanged.
                time = actionData.time * multiply * ScoreSystem.Instance.GetDifficultyMultiplier();
                Debug.Log("ScoreSystem: Added " + (actionData.points * multiply) + " points to " + Name + " / " + actionScore.Name + " Time + " + time);
            }
        }
    }

    /// <summary>
    /// Overwrites rather than adds, so a repeated connection replaces its earlier score.
    /// </summary>
    public void SetActionPoints(Enums.ScoreSystemAction actionName, int value)
    {
        ActionScoreData actionData = GetActionScoreData(actionName);

        if (actionData == null || actionScores.Count == 0) return;

        foreach (ActionScore actionScore in actionScores)
        {
            if (actionScore.Name == actionName)
            {
                actionScore.Points = value;
                time = actionData.time * ScoreSystem.Instance.GetDifficultyMultiplier();
                Debug.Log("ScoreSystem: Added " + value + " points to " + Name + " / " + actionScore.Name + " Time + " + time);
            }
        }
    }

    public void AddConnectionPoints(Enums.ScoreSystemAction actionName, Enums.AreaObject objToConnect, Vector3 plainPoint, Vector3 vehiclePoint)
    {
        PlaneConnectionScoreData connectionData = ScoreSystem.Instance.GetConnectionData(objToConnect);

        // A zero plane point is treated as no point and scores nothing.
        if (connectionData == null || plainPoint == Vector3.zero) return;

        // The vertical offset is scored here as a height difference, and the horizontal offset
        // below as a distance in the XZ plane.
        float offsetY = Mathf.Abs(plainPoint.y - vehiclePoint.y);

        Vector3 plainPointXZ = new Vector3(plainPoint.x, 0, plainPoint.z);
        Vector3 vehiclePointXZ = new Vector3(vehiclePoint.x, 0, vehiclePoint.z);
        float dist = Vector3.Distance(plainPointXZ, vehiclePointXZ);
        // Maps distance linearly onto 1..0 between offsetMin.x and offsetMax.x, and the clamp caps
        // anything closer at 1 and anything farther at 0. With offsetMin.x 0.5, offsetMax.x 2.5
        // and distance 1.5, val is 1 − 1.0/2.0 = 0.5.
        float val = 1.0f - (dist - connectionData.offsetMin.x) / (connectionData.offsetMax.x - connectionData.offsetMin.x);
        val = Mathf.Clamp(val, 0, 1);

        float valY = 1.0f - (offsetY - connectionData.offsetMin.y) / (connectionData.offsetMax.y - connectionData.offsetMin.y);
        valY = Mathf.Clamp(valY, 0, 1);

        // Averages the two scores: val 0.5 with valY 1 gives 0.75, so an action worth 40 points
        // stores 30 after truncation.
        float val2 = (val + valY) / 2.0f;
        Debug.Log("ScoreSystem: Connection offset X = " + val + ", offset Y = " + valY + ", offset = " + val2);

        SetActionPoints(actionName, (int)(GetActionScoreData(actionName).points * val2));

        // The achievement check needs both offsets inside their offsetMin bounds, since only then
        // are both scores clamped to exactly 1.
        if (val2 == 1)
            CheckConnectionAcievements(actionName);
    }

    /// <summary>
    /// Base points plus every action's points, clamped to pointsMin..pointsMax, while missing data
    /// gives 0 without clamping.
    /// </summary>
    public int GetOperationPoints()
    {
        if (operationScoreData == null)
            return 0;

        int totalPoints = operationScoreData.points;

        foreach (ActionScore actionScore in actionScores)
        {
            totalPoints += actionScore.Points;
        }

        totalPoints = Mathf.Clamp(totalPoints, operationScoreData.pointsMin, operationScoreData.pointsMax);

        return totalPoints;
    }

    /// <summary>
    /// Same clamp as GetOperationPoints, applied after adding only positive action points.
    /// </summary>
    public int GetGainedPoints()
    {
        if (operationScoreData == null)
            return 0;

        int totalPoints = operationScoreData.points;

        foreach (ActionScore actionScore in actionScores)
        {
            if(actionScore.Points > 0)
                totalPoints += actionScore.Points;
        }

        totalPoints = Mathf.Clamp(totalPoints, operationScoreData.pointsMin, operationScoreData.pointsMax);

        return totalPoints;
    }

    /// <summary>
    /// Adds only negative action points, and the base points are still included.
    /// </summary>
    public int GetLostedPoints()
    {
        if (operationScoreData == null)
            return 0;

        int totalPoints = operationScoreData.points;

        foreach (ActionScore actionScore in actionScores)
        {
            if (actionScore.Points < 0)
                totalPoints += actionScore.Points;
        }

        totalPoints = Mathf.Clamp(totalPoints, operationScoreData.pointsMin, operationScoreData.pointsMax);

        return totalPoints;
    }

    /// <summary>
    /// Base time scales with difficulty but each action's time is added unscaled: base 60 at
    /// multiplier 1.5 plus actions of 10 and 5 gives 105.
    /// </summary>
    public float GetOperationTime()
    {
        if (operationScoreData == null)
            return 0;

        float time = operationScoreData.time * ScoreSystem.Instance.GetDifficultyMultiplier();

        foreach (ActionScoreData actionScore in operationScoreData.actionScoreDatas)
        {
            time += actionScore.time;
        }

        return time;
    }

    /// <summary>
    /// Only the two connection actions unlock an achievement, and any other action name does
    /// nothing.
    /// </summary>
    private void CheckConnectionAcievements(Enums.ScoreSystemAction actionName)
    {
        PlatformManager pM = PlatformManager.GetInstance();

        switch (actionName)
        {
            case Enums.ScoreSystemAction.StairsCar_Connection:
                pM.UnlockAchievement(Enums.Achievement.ACH_STAIRS_MASTER);
                break;
            case Enums.ScoreSystemAction.JetWay_Connection:
                pM.UnlockAchievement(Enums.Achievement.ACH_JETWAY_MASTER);
                break;
        }
    }
}

/// <summary>
/// Point counter for one action, which OperationScore adds to or overwrites through Points.
/// </summary>
[System.Serializable]
public class ActionScore
{
    public int Points;
    public float Time;

    public ActionScore(Enums.ScoreSystemAction actionName)
    {
        Name = actionName;
    }

    public Enums.ScoreSystemAction Name { get; private set; }
}

///Multiply time by difficulty multiplier
[System.Serializable]
public class DifficultyMultiplier
{
    [SerializeField] Enums.Difficulty difficulty;
    [SerializeField] float multiplier;

    public float GetMultiplier()
    {
        return multiplier;
    }

    public Enums.Difficulty GetDifficulty()
    {
        return difficulty;
    }
}
