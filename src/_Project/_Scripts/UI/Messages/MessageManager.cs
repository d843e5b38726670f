#define MESSAGE_MGR_LOG
using UnityEngine;
using System;
using System.Collections.Generic;

using System.Linq;

// Manages messages.
public class MessageManager : SingletonMonoBehaviour<MessageManager> {

    /// <summary>
    /// For messages with a showDelay, this is raised from DelayedShowPanel rather than from Update.
    /// </summary>
    public event System.Action<MessageData> OnMessageDisplayed;

    [System.Serializable]
    public class MessageTypePriority {

        public string typeName;
        [UnityEngine.Serialization.FormerlySerializedAs("param1")]
        public string panelName;
        public float displayBlackout = 0; // Time (in hours) that the panel will not be displayed after having been seen.
        public float showDelay = 0;
        public bool removeIfNotReady = false;
        public bool allowOnFirstBoot = false;

        public bool allowBeforeTutorial = false; // If true, message will be shown before player has played their first run

        public float firstShownHours = 0; // Amount of hours player must have played for message to be shown.
        public float firstShownRuns = 0; // Amount of runs player must have played for message to be shown.
        public bool ignoredInChinaBuilds = false;

        public List<string> activeScreens = new List<string>(); //accepts ScreenNames, from UIScreen.ScreenName

        public override string ToString()
        {
            return "{MessageTypePriority:" + typeName + "}";
        }
    }

    /// <summary>
    /// MessageData used to be a definition on MessageTypePriority components
    /// essentially there were dupes of the variants of data, this caused issues with
    /// message prioritisation and the messages based upon that incorrect information
    /// </summary>
    public class MessageData {
        public string messageTypeName;
        public string panelName; // Responsible prefab name for displaying this message.
        public object messageData;

        /// <summary>
        /// Object Reference to the associated MessageTypePriority, keep in
        /// mind that this messagePriorityRef can be null, if you want to do
        /// comparisons based upon string, fall back to Messagemanager.LookupMessagePriority
        /// </summary>
        private MessageTypePriority _messagePriorityRef = null;
        public MessageTypePriority messagePriorityRef {
            get {
                // Looked up lazily by type name. It stays null for an unknown type and is looked
                // up again on every read until found.
                if (_messagePriorityRef == null) {
                    _messagePriorityRef = MessageManager.Instance.LookupMessagePriority(messageTypeName); //late init handler
                }
                return _messagePriorityRef;
            }
            set {
                _messagePriorityRef = value;
            }
        }

        public override string ToString()
        {
            return "{MessageData:" + messageTypeName + "}";
        }
    }

    private string m_LastTriggerPanel = "";
    public string[] ActiveScreenNames;
    public int m_MaxTriggersPerScreen;
    /// <summary>
    /// Messages shown since the last ResetTriggerEvent, capped by m_MaxTriggersPerScreen.
    /// </summary>
    private int m_CurrentTriggerCount = 0;
    private bool m_CheckedServerOverrides = false;
    /// <summary>
    /// Runs counted this session by OnNewRunStarted. While this is 0, only types with
    /// allowOnFirstBoot can be shown.
    /// </summary>
    private int m_MenuHits = 0;
    private string debugPrioritisePanel = null;

    // Parameters for a proper implementation of messages!
    public List<MessageTypePriority> MessageTypes;
    /// <summary>
    /// The order of MessageTypes is the display priority: Update walks it from index 0, so earlier
    /// entries win. The queue holds at most one message per type.
    /// </summary>
    private List<MessageData> _messageQueue = new List<MessageData>();
    public int m_delayedMessageRetryInterval; // Delayed messages (i.e pop up one second after entering screen) retry at this interval on failure

    /// <summary>
    /// Set while a message is shown or waiting out its showDelay, and no other message starts while
    /// it is set. Cleared when its panel is disabled or a delayed show cannot find its screen.
    /// </summary>
    private MessageData _activeMessage; // who's the active message, who's the f**kin' active message.

    public MessageData GetActiveMessage()
    {
        return _activeMessage;
    }

    public void Start() {
        //listens for a screen transition to occur and for updates
        SingletonMonoBehaviour<UI>.Instance.OnPanelEnabled += UIPanelEnabled;
        SingletonMonoBehaviour<UI>.Instance.OnPanelDisabled += UIPanelDisabled;

        //setup our moon bug tooling
        MoonBug.AddFunction(MoonBugHelper.FuncId_ToggleMessagemanagerMenu, "Show MessageManager", ToggleDebugWindow);
    }

    private void UIPanelDisabled(UIPanel pPanel)
    {
        // Matched by panel name, which Update copies onto the active message.
        if (_activeMessage != null && pPanel.name == _activeMessage.panelName) {
            _activeMessage = null; // active message has been cleared!
        }
    }

    private void UIPanelEnabled(UIPanel pPanel)
    {
    }

    //============= Public set/handlers =============
    public void CreateMessage(string pMessageTypeName) {
        CreateMessage(pMessageTypeName, null);
    }

    //public function to request a message of a given type. If a message of this type is already queued we don't do anything.
    public void CreateMessage(string pMessageTypeName, object pMessageData) {

        //Validate the messageTypeName
        if (MessageTypes.FindIndex(t => t.typeName == pMessageTypeName) == -1) {
            // Unknown types are only logged here; the null priority check below then rejects them.
            Debug.LogError("[MessageManager] Unknown messageType: " + pMessageTypeName);
        }

        var messageData = new MessageData() { messageTypeName = pMessageTypeName, messageData = pMessageData };
        if (messageData.messagePriorityRef == null || messageData.messagePriorityRef.panelName == null) {
            Debug.Log("Invalid message data, no messagePriorityRef associated with data.");
            return;
        }

        // Setup runs before the duplicate check, so the panel gets the newest data even when the
        // message is not queued again.
        IMessage messageInterface = GetMessageInterface(messageData.messagePriorityRef.panelName);
        if (messageInterface != null) {
            messageInterface.MessageSetup(messageData);
        }

        //check if there is already a message of this type in the queue
        var e = _messageQueue.GetEnumerator();
        while(e.MoveNext())
        { 
            if (e.Current.messageTypeName == pMessageTypeName) {
                return; //If it's already in the queue we just don't bother.
            }
        }

        _messageQueue.Add(messageData);
    }

    public bool IsDebugMessagePending {
        get { return debugPrioritisePanel != null; }
    }

    public void Update() {

        //early exit of update loop if no TopScreen exists yet.
        if (UIScreen.TopScreen == null){ return; }

        bool tutorialComplete = UISingletonScreen<PurchaseTutorial>.Instance.IsTutorialComplete();
        // At most one message starts per frame. None starts while one is active or once the
        // per-screen cap is reached.
        if (_messageQueue.Count > 0 && _activeMessage == null && m_CurrentTriggerCount < m_MaxTriggersPerScreen) {
            int priorityLowerLimit = 0, priorityUpperLimit = MessageTypes.Count;
            if (IsDebugMessagePending)
            { //set a different search range
                // A pending debug type narrows the walk to that single priority index.
                priorityLowerLimit = MessageTypes.FindIndex(t => t.typeName == debugPrioritisePanel);
                if (priorityLowerLimit != -1)
                { //found debug priority panel.
                    priorityUpperLimit = priorityLowerLimit + 1; //it will run once, walking the list.
                }
                else
                {
                    DebugUtil.LogError("[MessageManager] Unrecognised debugPrioritisePanel:" + debugPrioritisePanel);
                    // The upper limit is still MessageTypes.Count, so this falls back to the full
                    // walk.
                    priorityLowerLimit = 0; //try again with default priority behaviour
                    debugPrioritisePanel = null;
                }
            }

            //Walk through our list of priorities and then look for the message type in our queue. If it's there then we 
            //call ShowMenu() on the UIScreen object parent of the message panel.
            for (int i = priorityLowerLimit; i < priorityUpperLimit; i++) {
                // A pending debug message bypasses the tutorial gate.
                if( tutorialComplete || MessageTypes[i].allowBeforeTutorial || IsDebugMessagePending) {
                    if (MessageTypes[i].activeScreens.FindIndex(s => s == UIScreen.TopScreen.ScreenName) != -1) { // if our priority message can't be shown in the top screen, then we have nothing to do.

                        for (int j = 0; j < _messageQueue.Count; j++) {
                            var messageInQueue = _messageQueue[j];
                            if (messageInQueue.messageTypeName == MessageTypes[i].typeName)  { // we found a queued message of the high priority type, now lets to see if we can show it.
                                // Caches the priority on the message, so later reads skip the
                                // lookup.
                                messageInQueue.messagePriorityRef = MessageTypes[i];
                                if (ReadyToDisplayMessage(messageInQueue, MessageTypes[i])) {

                                    // Set before any delayed show, so nothing else starts during
                                    // the delay.
                                    _activeMessage = messageInQueue;

                                    if (MessageTypes[i].showDelay > 0f) {
                                        // On this path the timestamp, the trigger count and
                                        // OnMessageDisplayed are handled in DelayedShowPanel.
                                        this.InvokeFF("DelayedShowPanel", MessageTypes[i].showDelay, messageInQueue);
                                    } else {
                                        ShowScreen(messageInQueue.messagePriorityRef.panelName, true);

                                        // Stored as milliseconds since the Unix epoch.
                                        // ReadyToDisplayMessage reads it back for the blackout
                                        // check.
                                        SingletonMonoBehaviour<User>.Instance.SetSetting("MM_" + messageInQueue.messageTypeName, (long)DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);
                                        m_CurrentTriggerCount++;

                                        if (OnMessageDisplayed != null)
                                            OnMessageDisplayed(messageInQueue);
                                    }
                                    // Copied so UIPanelDisabled can clear the active message by
                                    // panel name.
                                    _activeMessage.panelName = MessageTypes[i].panelName;
                                    // Removing inside the loop is fine here because the method
                                    // returns straight after.
                                    _messageQueue.Remove(messageInQueue);

                                    if (debugPrioritisePanel == MessageTypes[i].typeName) {
                                        debugPrioritisePanel = null;
                                    }

                                    return; // Show shown, we can't show any more messages.
                                } else if (messageInQueue.messagePriorityRef.removeIfNotReady) {
                                    _messageQueue.Remove(messageInQueue);
                                    if (debugPrioritisePanel == MessageTypes[i].typeName)
                                        debugPrioritisePanel = null;
                                    // Steps back so the entry that shifted into slot j is not
                                    // skipped.
                                    --j;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    //abstraction to a / backwards compatible with existing MirrorScreen / IMessage messaging system.
    public void ShowScreen(string panelName, bool show) {

        IMessage messageInterface = GetMessageInterface(panelName);
        if (messageInterface != null && show) {
            messageInterface.OnMessageManagerWillShow();
        }

        UIPanel uiPanel = SingletonMonoBehaviour<UI>.Instance.GetPanel(panelName);
        // A parent UIScreen takes precedence. Panels without one fall back to DisplayPanel.
        UIScreen uiScreen = (uiPanel != null && uiPanel.transform.parent) ? uiPanel.transform.parent.GetComponent<UIScreen>() : null;
        if (uiScreen) {
            if (show) {
                uiScreen.ShowMenu();
            } else {
                uiScreen.HideMenu();
            }
        } else { //legacy compatibility
            SingletonMonoBehaviour<UI>.Instance.DisplayPanel(panelName, show);
        }
    }

    //used to run showmessage at a later date.
    public void DelayedShowPanel(MessageData msg) {
        int topLevelScreenIndex = -1;
        if (UIScreen.TopScreen != null) {
            topLevelScreenIndex = Array.FindIndex(msg.messagePriorityRef.activeScreens.ToArray(), s => s == UIScreen.TopScreen.ScreenName);
        }
        // If the top screen is no longer one of the message's active screens, the message is
        // queued again instead of dropped.
        if (topLevelScreenIndex != -1) { //ensures we haven't moved the target screen for the message.
            if (m_CurrentTriggerCount < m_MaxTriggersPerScreen) {
                ShowScreen(msg.messagePriorityRef.panelName, true);
                
                SingletonMonoBehaviour<User>.Instance.SetSetting("MM_" + msg.messageTypeName, (long)DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);
                m_CurrentTriggerCount++;
            }
        } else {
            _activeMessage = null; //We want to remove current message, because we are unable to show the message
            // The message goes to the back of the queue, unless its type is already queued.
            CreateMessage(msg.messageTypeName, msg.messageData);
        }

        //at this point we don't differentiate between DelayedShowPanel being used or not.
        if (OnMessageDisplayed != null)
            OnMessageDisplayed(msg);
    }

    private bool ReadyToDisplayMessage(MessageData pMsg, MessageTypePriority pMsgType) {

        // Debug-prioritised messages skip the blackout, minimum runs, minimum hours and first-boot
        // checks. The panel's own readiness check still applies.
        if (!IsDebugMessagePending) {
            // First check if the panel has been displayed within the blackout period.
            long lastDisplayTS = 0;
            SingletonMonoBehaviour<User>.Instance.GetSetting("MM_" + pMsg.messageTypeName, out lastDisplayTS);
            // Converts the stored milliseconds back to UTC. A stored 0 decodes to 1970 and so
            // passes any blackout.
            DateTime lastDisplay = new DateTime(new System.DateTime(1970, 1, 1).Ticks + lastDisplayTS * System.TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
            // Inclusive: with displayBlackout 24, a message shown exactly 24 hours ago is still
            // blocked.
            if (DateTime.UtcNow - lastDisplay <= TimeSpan.FromHours(pMsgType.displayBlackout)) {
                return false; // Panel was shown recently, it's in it's blackout period.
            }

            // Next check if player has reached minimum requirements to have the panel shown.
            int rCount = 0;
            SingletonMonoBehaviour<User>.Instance.GetSetting("NumberOfRuns", out rCount);
            
            long firstPlayedDate;
            SingletonMonoBehaviour<User>.Instance.GetSetting("FirstPlayedDate", out firstPlayedDate);
            // Hours become milliseconds: firstShownHours 1.5 adds 5,400,000 to FirstPlayedDate.
            long firstShownDate = firstPlayedDate + (long)(pMsgType.firstShownHours * 1000 * 60 * 60);

            
            long unixNow =  FuzzNetTime.DateTimeToEpoch( DateTime.Now );
            // firstShownRuns is a float, so a value of 2.5 requires 3 runs.
            if (rCount < pMsgType.firstShownRuns || unixNow < firstShownDate) {
                return false; // Not enough runs/played time completed for this panel to be shown.
            }
            if (m_MenuHits < 1 && pMsgType.allowOnFirstBoot == false) {
                return false; // Not allowed to show after menu/runs have been played because it's the players first boot.
            }
        }

        //ask the screen thats going to be displaying the message if its is ready.
        IMessage messageInterface = GetMessageInterface(pMsg.messagePriorityRef.panelName);
        if (messageInterface  == null) { 
            return true; // Assume a panel that doesn't implement IMessage is always ready to be displayed.
        }
        return messageInterface.ReadyToDisplayMessage();
    }

    // Find IMessage interface for a message by looking for an interface on the UIscreen that's it's parent, otherwise on the
    // prefab root. 
    private IMessage GetMessageInterface(string panelName) {
        UIPanel uiPanel = SingletonMonoBehaviour<UI>.Instance.GetPanel(panelName);
        if (uiPanel != null) {
            if (uiPanel.transform.parent) {
                UIScreen screen = uiPanel.transform.parent.GetComponent<UIScreen>();
                // A parent UIScreen implementing IMessage wins over components on the panel
                // itself.
                if (screen && screen is IMessage) {
                    return (IMessage)screen;
                }
            }

            Component[] components = uiPanel.GetComponents<Component>();
            for (int i = 0; i < components.Length; i++) {
                // Returns the first match in GetComponents order.
                if (components[i] is IMessage) {
                    return (IMessage)components[i];
                }
            }
        } else {
            DebugLogWarning("Unable to locate panel of name: " + panelName);
        }

        return null;
    }

    private MessageTypePriority LookupMessagePriority(string messageTypeName) {
        for (int i = 0; i < MessageTypes.Count; i++) {
            if (MessageTypes[i].typeName == messageTypeName) {
                return MessageTypes[i];
            }
        }
        return null;
    }

    // Called by game controller to reset triggered panel count.
    public void ResetTriggerEvent() {
        m_LastTriggerPanel = "";
        m_CurrentTriggerCount = 0;

        //Check for server side message parameter changes
        if (!m_CheckedServerOverrides) {
           // Server overrides are applied once, on the first call where the config is available.
           // Later calls skip them.
           var config = HTR2GlobalConfig.Instance.MessageManagementData;
           if (config != null) {                
                m_CheckedServerOverrides = true;
                
                if (config.ContainsKey("MaxPopupsPerScreen"))
                    m_MaxTriggersPerScreen = (int)GetAsFloat(config["MaxPopupsPerScreen"]);

                if (config.ContainsKey("MessageData")) {
                    List<object> msgData = config["MessageData"] as List<object>;
                    // MessageTypes is rebuilt from the server list. The server order becomes the
                    // new priority order, and types that are unlisted or unknown are dropped.
                    List<MessageTypePriority> updatedTypes = new List<MessageTypePriority>();
                    for (int i = 0; i < msgData.Count; i++) {
                        Dictionary<string, object> aMsgData = msgData[i] as Dictionary<string, object>;
                        // Names match case-insensitively. MinHours, MinRuns, DisplayDelaySeconds,
                        // FrequencyHours and AllowedOnBoot must be present, or the lookup throws.
                        MessageTypePriority typePriority = _GetPriorityFromName(aMsgData["MessageType"] as string);
                        if (typePriority != null)
                        { //apply server-side information on known messagetype
                            typePriority.firstShownHours = GetAsFloat(aMsgData["MinHours"], 0f);
                            typePriority.firstShownRuns = GetAsFloat(aMsgData["MinRuns"], 0f);
                            typePriority.showDelay = GetAsFloat(aMsgData["DisplayDelaySeconds"], 0f);
                            typePriority.displayBlackout = GetAsFloat(aMsgData["FrequencyHours"], 0f);
                            typePriority.allowOnFirstBoot = bool.Parse(aMsgData["AllowedOnBoot"].ToString());
					        // When these optional keys are absent, the type keeps its existing
					        // value.
					        if (aMsgData.ContainsKey("IgnoredInChinaBuilds")){
						        typePriority.ignoredInChinaBuilds = bool.Parse(aMsgData["IgnoredInChinaBuilds"].ToString());
					        }
					        if (aMsgData.ContainsKey("AllowBeforeTutorial")){
						        typePriority.allowBeforeTutorial = bool.Parse(aMsgData["AllowBeforeTutorial"].ToString());
					        }

                            updatedTypes.Add(typePriority);
                        }
                    }
                    MessageTypes = updatedTypes;
                }
            }
        }
    }

    private MessageTypePriority _GetPriorityFromName(string lMessageName)
    {
        for (int i = 0; i < MessageTypes.Count; i++)
            if (MessageTypes[i].typeName.Equals(lMessageName, StringComparison.OrdinalIgnoreCase))
                return MessageTypes[i];
        return null;
    }

    public float GetAsFloat(object lObject, float lDefault = 0f)
    {
        if (lObject == null)
            return lDefault;
        // Accepts only a boxed double or long. Any other type, such as int, throws
        // InvalidCastException.
        return lObject.GetType() == typeof(double) ? (float)((double)lObject) : (float)((long)lObject);
    }
    
    // This is a specific call to increment the player's session count. It checks if we've unlocked the first start yet first. 
    public void OnNewRunStarted() {
        // Runs count only once both tutorial flags report complete. m_MenuHits and NumberOfRuns
        // increase together.
        if (GameController.Instance.tutorialComplete && UISingletonScreen<PurchaseTutorial>.Instance.IsTutorialComplete()) {
            ++m_MenuHits;
            SingletonMonoBehaviour<User>.Instance.IncrementSetting("NumberOfRuns", 1);
            DebugLog("Menu Hit! value now: " + m_MenuHits);
        } else {
            DebugLog("Not counting menu hit, tutorial not complete.");
        }
    }

    public void TestMessage(string messageType) {
        var messageTypePriority = LookupMessagePriority(messageType);

        // messageType must name a configured type. An unknown one leaves messageTypePriority null,
        // and this line throws.
        var messageInterface = GetMessageInterface(messageTypePriority.panelName);
        if (messageInterface != null) {
            if (IsDebugMessagePending)
            {
                Debug.LogWarning("[MessageManager] Overriding debug prioritisePanel from:" + debugPrioritisePanel + " to " + messageType);
            }
            debugPrioritisePanel = messageType;

            // Resetting the cap lets the test message show even after the per-screen limit was
            // reached.
            m_CurrentTriggerCount = 0; //allows us to show the priority message regardless

            if(_activeMessage !=null){
                // Update starts nothing while _activeMessage is set, so the current panel is
                // hidden first.
                ShowScreen(_activeMessage.panelName, false);
            }

            object testData;
            // The panel supplies its own sample data for the test message.
            messageInterface.OnTestMessage(out testData);

            CreateMessage(messageType, testData);

            return;
        }

        Debug.LogError("[MessageManager] Expected panel:" + messageTypePriority.panelName + " to have a UIScreen parent implementing IMessage", gameObject);
    }

    static DebugWindow debugWin = new DebugWindow();
    class DebugWindow
    {
        public int id;
        public Rect window;

        public bool show;
        public string selectedType;
    }

    public void ToggleDebugWindow() {
        debugWin.show = !debugWin.show;
    }

    private void DrawDebugWindow(int pWindowId)
    {
        // Ignores calls for any other window id.
        if (debugWin.id != pWindowId)
            return;

        GUILayout.BeginVertical("Box");

        // Draw panel of all the item types, and a box above that details each item
        GUILayout.BeginVertical("Box");
        GUILayout.Label("- Test Message Types -");
        GUILayout.Space(4);

        string[] types = (from type in MessageTypes select type.typeName).ToArray();
        // With -1 as the selection no button stays selected. A click returns its index, and no
        // click returns -1.
        int typeChoice = GUILayout.SelectionGrid(-1, types, 1);
        if (typeChoice != -1)
        {
            TestMessage(types[typeChoice]);
        }
        GUILayout.EndVertical(); // END - Panel box
 
        GUILayout.Space(4);
        if (GUILayout.Button("Close"))
        {
            ToggleDebugWindow();
        }

        GUILayout.EndVertical();
        // Called last, so the controls above receive their input before the rest of the window
        // becomes a drag area.
        GUI.DragWindow();
    }

    /// <summary>
    /// Calls to these are removed at compile time unless MESSAGE_MGR_LOG is defined, which this
    /// file does at the top.
    /// </summary>
    [System.Diagnostics.Conditional("MESSAGE_MGR_LOG")]
    static void DebugLog(string lLog)
    {
        Debug.Log(string.Format("[MessageManager]{0}", lLog));
    }
    [System.Diagnostics.Conditional("MESSAGE_MGR_LOG")]
    static void DebugLogWarning(string lLog)
    {
        Debug.LogWarning(string.Format("[MessageManager]{0}", lLog));
    }
    [System.Diagnostics.Conditional("MESSAGE_MGR_LOG")]
    static void DebugLogError(string lLog)
    {
        Debug.LogError(string.Format("[MessageManager]{0}", lLog));
    }

    
}
