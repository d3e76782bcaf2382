/*
 * Runs an interactive screen that maps one joystick's raw buttons and axes onto the pictured
 * buttons of a standard OUYA pad and saves the result as a JSON mapping file. The mouse ray picks
 * objects in the scene, and GameObject layers do double duty: an object on activeLayer counts as
 * highlighted, and an invert toggle on activeLayer means its axis is saved as inverted. Update
 * drives a state machine: message, then chooseOuyaButton where a pad button is picked, then
 * chooseInput where an input is attached or detached. Test, done and back are reached through the
 * screen buttons or another controller's jump. The joystick comes from ControllerManager's
 * controllerToMapId or from a map handed over by ControllerMapperEditor, and done writes into the
 * ControllerMappings folder that ControllerManager reads.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LitJson;

//##-- ControllerMapper --##
[System.Serializable]
public class ControllerMapperOuyaButtons 
{
	public string name;
	public GameObject OuyaButtonObj;
	/// <summary>
	/// Raw inputs attached to this pad button; InputButtonClicked toggles entries, and
	/// SaveControllerMapping writes them out.
	/// </summary>
	public List<ControllerMapperInputButtons> attachedInputs;

	/// <summary>
	/// These two flags decide which kind of input can be picked for this pad button and which live
	/// feedback shows while it is chosen.
	/// </summary>
	public bool allowButtonsMapping = true;
	public bool allowAxisMapping = true;
}
[System.Serializable]
public class ControllerMapperInputButtons 
{
	/// <summary>
	/// Raw joystick button number, or axis number when axisObj is set.
	/// </summary>
	public int id;
	public GameObject buttonObj;
	/// <summary>
	/// An input with axisObj is treated as an axis throughout this class; without one it is a
	/// button.
	/// </summary>
	public GameObject axisObj;
	/// <summary>
	/// Its layer is the invert flag: activeLayer means inverted, both when saving and when loading.
	/// </summary>
	public GameObject axisInvertObj;

	/// <summary>
	/// Captured in Start; axis bars are drawn by scaling this X by the axis value and collapse to
	/// an X of zero when idle.
	/// </summary>
	[HideInInspector]
	public Vector3 originalAxisObjScale;
}


public class ControllerMapper : MonoBehaviour
{
    public enum ControllerMapperState
    {
        chooseOuyaButton,
        chooseInput,
        test,
        done,
        message,
        back,
    }

    public ControllerMapperState state;

    /// <summary>
    /// Index into the joystick names for the pad being mapped; axis names use it plus one.
    /// </summary>
    public int controllerId;
    private string controllerFullName;

    public TextMesh controllerName;
    public TextMesh uidTextmesh;
    public string uid;

    public TextMesh instructionText;

    public Camera cam;
    public LayerMask buttonLayers;
    /// <summary>
    /// Layer numbers of "Buttons" and "BG", looked up in Start; objects are moved between them to
    /// mark idle and active items.
    /// </summary>
    private int buttonLayer;
    private int activeLayer;
    private Ray mouseRay;

    public List<ControllerMapperOuyaButtons> buttons;
    public List<ControllerMapperInputButtons> inputs;

    /// <summary>
    /// Pad button being mapped during chooseInput; cleared when that state is left or test is
    /// entered.
    /// </summary>
    private ControllerMapperOuyaButtons activeOuyaButton;

    public GameObject testButtonObj;
    public GameObject doneButtonObj;

    public GameObject rootGameObj;

    /// <summary>
    /// Found in Start; when present, this screen was opened from the editor and returns to it.
    /// </summary>
    private ControllerMapperEditor controllerMappingEditor;

    public Texture2D cursorIcon;

    /// <summary>
    /// Written into each saved file and replaced by a loaded map's version.
    /// </summary>
    public int version = 1;

    /// <summary>
    /// Longer controller names are cut to this many characters and "..." is appended.
    /// </summary>
    public int maxNameLength = 10;

    public GameObject messageObj;
    public TextMesh messageText;

    /// <summary>
    /// Empty until LoadMapping sets it; while empty, saving picks a new random file name.
    /// </summary>
    private string filename = string.Empty;


    // Use this for initialization
    void Start()
    {
        buttonLayer = LayerMask.NameToLayer("Buttons");
        activeLayer = LayerMask.NameToLayer("BG");

        foreach (ControllerMapperInputButtons input in inputs)
        {
            if (input.axisObj != null)
            {
                // Each axis bar's size is kept and its width set to zero, so the bars start empty.
                input.originalAxisObjScale = input.axisObj.transform.localScale;
                Vector3 scale = input.originalAxisObjScale;
                scale.x = 0;
                input.axisObj.transform.localScale = scale;
            }
        }

        controllerMappingEditor = FindObjectOfType(typeof(ControllerMapperEditor)) as ControllerMapperEditor;
        if (controllerMappingEditor != null)
        {
            // With a map from the editor, the editor's view is hidden and the selected map is
            // loaded, skipping the unknown-controller message.
            controllerMappingEditor.rootGameObj.SetActive(false);

            if (controllerMappingEditor.mappings.Count > 0)
            {
                LoadMapping(controllerMappingEditor.mappings[controllerMappingEditor.currentlySelectedId]);

                state = ControllerMapperState.chooseOuyaButton;

                return;
            }
        }

        if (Managers.controllerManager != null)
        {
            controllerId = Managers.controllerManager.GetControllerToMapId();
        }

        // check for 'unkown' controller mapping
        string[] joystickNames = Input.GetJoystickNames();
        // With no joystick at all, the screen keeps its inspector state and no name is shown.
        if (joystickNames.Length < 1)
        {
            Debug.LogWarning("No joysticks connected!");
            return;
        }
        // controllerId indexes the current joystick names, so it must be a valid index; e.g. id 1
        // needs at least two names.
        controllerFullName = joystickNames[controllerId];

        controllerName.text = controllerFullName;
        // E.g. "Generic USB Joystick" (20 characters) with maxNameLength 10 becomes "Generic
        // US...".
        if (controllerName.text.Length > maxNameLength)
        {
            controllerName.text = controllerName.text.Substring(0, maxNameLength) + "...";
        }

        if (messageObj != null && messageText != null)
        {
            messageObj.SetActive(true);
            messageText.gameObject.SetActive(true);
            
            messageText.text = "An unknown controller has been detected.\n";
            messageText.text += "\t\t<color=yellow><b>" + controllerFullName + "</b></color>";
            messageText.text += "\n\nPlease use this controller mapping utility to map buttons and sticks on the above \n";
            messageText.text += "unknown controller to a standard OUYA controller.";

            // Without the message objects, the state keeps its inspector value here.
            state = ControllerMapperState.message;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // On PS3 at 720 lines, the mouse position is scaled by 2/3 and shifted up by 240 before
        // the ray is cast; e.g. (960, 540) becomes (640, 600).
        if (Application.platform == RuntimePlatform.PS3)
        {
            if (Screen.height == 720)
            {
                float scale = 0.6666667f;
                mouseRay = cam.ScreenPointToRay(new Vector3(Input.mousePosition.x * scale, Input.mousePosition.y * scale + 240, 0));
            }
            else
            {
                mouseRay = cam.ScreenPointToRay(Input.mousePosition);
            }
        }
        else
        {
            mouseRay = cam.ScreenPointToRay(Input.mousePosition);
        }
        Debug.DrawRay(mouseRay.origin, mouseRay.direction * cam.farClipPlane, Color.yellow);
        
        // The done and test buttons are put back on buttonLayer each frame, except the one
        // matching the current state, which stays marked.
        if (state != ControllerMapperState.done)
        {
            doneButtonObj.layer = buttonLayer;
        }
        else
        {
            doneButtonObj.layer = activeLayer;
        }

        if (state != ControllerMapperState.test)
        {
            testButtonObj.layer = buttonLayer;
        }
        else
        {
            testButtonObj.layer = activeLayer;
        }

        // The message panel is hidden once the state has moved past message.
        if (messageObj != null && state != ControllerMapperState.message && messageObj.activeInHierarchy)
        {
            messageObj.SetActive(false);
        }

        // Any controller other than the one being mapped leaves the screen by pressing jump; the
        // mapped pad is recognised by both id and name, so its own buttons can be learned without
        // triggering the exit.
        for (int i = 0; i < Managers.controllerManager.controllers.Count; i++)
        {
            if (Managers.controllerManager.controllers[i].controllerId == controllerId)
            {
                if (Managers.controllerManager.controllers[i].name == controllerFullName)
                {
                    continue;
                }
            }
            
            if (Managers.controllerManager.controllers[i].jump)
            {
                Managers.controllerManager.controllers[i].WaitForJumpOff();

                // escape
                state = ControllerMapperState.back;
                break;
            }
        }

        switch (state)
        {
            case ControllerMapperState.message:
                if (messageObj != null)
                {
                    // A click dismisses the message, and the frame returns early, so that click is
                    // not also taken by the invert toggle check below.
                    if (Input.GetMouseButtonDown(0))
                    {
                        messageObj.SetActive(false);
                        state = ControllerMapperState.chooseOuyaButton;
                    }
                    return;
                }
                else
                {
                    // With no message panel, the state moves straight on to choosing a pad button.
                    state = ControllerMapperState.chooseOuyaButton;
                }
                break;

            case ControllerMapperState.chooseOuyaButton:
                instructionText.text = "Choose a button or axis on the OUYA controller image";
                DoControllerRollovers();
                break;

            case ControllerMapperState.chooseInput:
                // Later texts overwrite earlier ones: buttons only gives the button text, axes
                // only gives the axis text, and both give the combined text.
                if (activeOuyaButton.allowButtonsMapping)
                {
                    instructionText.text = "Choose a button to map";
                }

                if (activeOuyaButton.allowAxisMapping)
                {
                    instructionText.text = "Choose an axis to map";
                }

                if (activeOuyaButton.allowButtonsMapping && activeOuyaButton.allowAxisMapping)
                {
                    instructionText.text = "Choose a button or axis to map";
                }

                instructionText.text += " (Use controller to figure out)";
                if (activeOuyaButton.attachedInputs.Count > 0)
                {
                    instructionText.text += "\nOr choose an already attached button/axis to remove";
                }

                // Hover and clicks are handled first, then live input from the pad, then the
                // attached inputs are marked again, so all three show together.
                DoInputRollovers(activeOuyaButton.allowButtonsMapping, activeOuyaButton.allowAxisMapping);

                DoActiveController();
                ShowAttachedInputs(activeOuyaButton);

                // A click that attached or detached an input, or picked test or done, changes the
                // state; highlights are then cleared and the pad button released.
                if (state != ControllerMapperState.chooseInput)
                {
                    ResetInputRollovers();
                    activeOuyaButton = null;
                }
                break;

            case ControllerMapperState.test:
                activeOuyaButton = null;

                instructionText.text = "Test your mapped buttons/axis on the controller";

                ResetInputRollovers();

                TestController();
                break;

            case ControllerMapperState.done:
                // Saving runs once, because the component disables itself and Update stops.
                SaveControllerMapping();
                enabled = false;
                break;

            case ControllerMapperState.back:
                
                enabled = false;

                // back returns to the editor when the editor opened this screen, or else to the
                // menu; the whole scene root is destroyed either way.
                if (controllerMappingEditor != null)
                {
                    controllerMappingEditor.Start();
                    controllerMappingEditor.rootGameObj.SetActive(true);
                    Managers.gameManager.state = GameState.controllerMapperEditor;
                }
                else
                {
                    Managers.menuManager.Init();
                    Managers.menuManager.Hide(true);
                    Managers.gameManager.state = GameState.menu;
                }

                Destroy(rootGameObj);
                return;
        }

        // The invert check runs in every state that reaches here: a left click on an object whose
        // name contains " Invert" flips its layer, which is the stored invert flag.
        RaycastHit hit = new RaycastHit();
        if (Physics.Raycast(mouseRay, out hit, cam.farClipPlane))
        {
            if (hit.collider.gameObject.name.Contains(" Invert"))
            {
                if (Input.GetMouseButtonDown(0))
                {
                    foreach (ControllerMapperInputButtons btn in inputs)
                    {
                        if (btn.axisInvertObj == hit.collider.gameObject)
                        {
                            if (btn.axisInvertObj.layer == buttonLayer)
                            {
                                btn.axisInvertObj.layer = activeLayer;
                            }
                            else
                            {
                                btn.axisInvertObj.layer = buttonLayer;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A pad button click counts only while choosing a pad button; that button becomes the active
    /// one, and input choice begins.
    /// </summary>
    private void OuyaButtonClicked(ControllerMapperOuyaButtons btn)
    {
        switch (state)
        {
            case ControllerMapperState.chooseOuyaButton:
                activeOuyaButton = btn;
                state = ControllerMapperState.chooseInput;
                break;
        }
    }

    /// <summary>
    /// Clicking an input toggles it on the active pad button, adding it when absent and removing it
    /// when present; either way control returns to choosing a pad button.
    /// </summary>
    private void InputButtonClicked(ControllerMapperInputButtons btn)
    {
        switch (state)
        {
            case ControllerMapperState.chooseInput:

                bool alreadyAttached = false;

                foreach (ControllerMapperInputButtons inputBtn in activeOuyaButton.attachedInputs)
                {
                    if (inputBtn == btn)
                    {
                        alreadyAttached = true;
                    }
                }

                if (!alreadyAttached)
                {
                    activeOuyaButton.attachedInputs.Add(btn);
                }
                else
                {
                    activeOuyaButton.attachedInputs.Remove(btn);
                }

                state = ControllerMapperState.chooseOuyaButton;
                break;
        }
    }

    /// <summary>
    /// Each frame all highlights are cleared and only the hovered item is marked; the done and test
    /// buttons are checked before the pad buttons, and a left click on them changes the state.
    /// </summary>
    private void DoControllerRollovers()
    {
        ResetInputRollovers();
        ResetOuyaRollovers();

        RaycastHit hit = new RaycastHit();
        if (Physics.Raycast(mouseRay, out hit, cam.farClipPlane, buttonLayers))
        {
            if (hit.collider.gameObject == doneButtonObj)
            {
                doneButtonObj.layer = activeLayer;

                if (Input.GetMouseButtonDown(0))
                {
                    state = ControllerMapperState.done;
                }

                return;
            }

            if (hit.collider.gameObject == testButtonObj)
            {
                testButtonObj.layer = activeLayer;

                if (Input.GetMouseButtonDown(0))
                {
                    state = ControllerMapperState.test;
                }

                return;
            }

            foreach (ControllerMapperOuyaButtons btn in buttons)
            {
                if (btn.OuyaButtonObj != hit.collider.gameObject)
                {
                    continue;
                }

                btn.OuyaButtonObj.layer = activeLayer;

                if (Input.GetMouseButtonDown(0))
                {
                    OuyaButtonClicked(btn);
                }

                // Hovering a pad button also marks the inputs already attached to it.
                ShowAttachedInputs(btn);

                break;
            }
        }
    }

    private void ShowAttachedInputs(ControllerMapperOuyaButtons btn)
    {
        foreach (ControllerMapperInputButtons inputBtn in btn.attachedInputs)
        {
            inputBtn.buttonObj.layer = activeLayer;
        }
    }

    /// <summary>
    /// Puts every input back on buttonLayer and collapses each axis bar to zero width while keeping
    /// the other components of its scale.
    /// </summary>
    private void ResetInputRollovers()
    {
        foreach (ControllerMapperInputButtons btn in inputs)
        {
            btn.buttonObj.layer = buttonLayer;

            if (btn.axisObj != null)
            {
                Vector3 scale = btn.originalAxisObjScale;
                scale.x = 0;
                btn.axisObj.transform.localScale = scale;
            }
        }
    }

    private void ResetOuyaRollovers()
    {
        foreach (ControllerMapperOuyaButtons btn in buttons)
        {
            btn.OuyaButtonObj.layer = buttonLayer;
        }
    }

    /// <summary>
    /// Only inputs of an allowed kind react to hover or click; e.g. with buttons true and axis
    /// false, axis rows are passed over, and clicking them does nothing.
    /// </summary>
    private void DoInputRollovers(bool buttons = false, bool axis = false)
    {
        ResetInputRollovers();

        RaycastHit hit = new RaycastHit();
        if (Physics.Raycast(mouseRay, out hit, cam.farClipPlane, buttonLayers))
        {
            if (hit.collider.gameObject == doneButtonObj)
            {
                doneButtonObj.layer = activeLayer;

                if (Input.GetMouseButtonDown(0))
                {
                    state = ControllerMapperState.done;
                }

                return;
            }

            if (hit.collider.gameObject == testButtonObj)
            {
                testButtonObj.layer = activeLayer;

                if (Input.GetMouseButtonDown(0))
                {
                    state = ControllerMapperState.test;
                }

                return;
            }

            foreach (ControllerMapperInputButtons btn in inputs)
            {
                if (btn.buttonObj != hit.collider.gameObject)
                {
                    continue;
                }

                if (btn.axisObj == null && !buttons)
                {
                    continue;
                }

                if (btn.axisObj != null && !axis)
                {
                    continue;
                }

                btn.buttonObj.layer = activeLayer;

                if (Input.GetMouseButtonDown(0))
                {
                    InputButtonClicked(btn);
                }

                break;
            }
        }
    }

    /// <summary>
    /// Live preview of the pad: held buttons are marked, and each axis bar's width is its original
    /// width times the axis value, e.g. 0.5 gives half width. Inputs of a kind the active pad
    /// button does not allow stay idle.
    /// </summary>
    private void DoActiveController()
    {
        foreach (ControllerMapperInputButtons btn in inputs)
        {
            if (btn.axisObj == null)
            {
                if (activeOuyaButton.allowButtonsMapping)
                {
                    if (Input.GetKey(Helper.GetJoystickKeyCode(controllerId, btn.id)))
                    {
                        btn.buttonObj.layer = activeLayer;
                    }
                }
            }
            else
            {
                if (activeOuyaButton.allowAxisMapping)
                {
                    Vector3 scale = btn.originalAxisObjScale;
                    // E.g. controllerId 0 and id 3 give "Joy1 Axis 3"; Input.GetAxis needs every
                    // such name defined in the project's input settings.
                    scale.x *= Input.GetAxis("Joy" + (controllerId + 1) + " Axis " + btn.id);

                    if (btn.axisInvertObj != null)
                    {
                        // While the toggle sits on buttonLayer, the shown bar is mirrored.
                        if (btn.axisInvertObj.layer == buttonLayer)
                        {
                            scale.x *= -1;
                        }
                    }

                    btn.axisObj.transform.localScale = scale;
                }
            }
        }
    }

    /// <summary>
    /// Each pad button lights when any attached button is held or any attached axis passes 0.5 in
    /// either direction.
    /// </summary>
    private void TestController()
    {
        ResetOuyaRollovers();
        foreach (ControllerMapperOuyaButtons btn in buttons)
        {
            foreach (ControllerMapperInputButtons input in btn.attachedInputs)
            {
                if (input.axisObj == null)
                {
                    if (Input.GetKey(Helper.GetJoystickKeyCode(controllerId, input.id)))
                    {
                        btn.OuyaButtonObj.layer = activeLayer;
                        input.buttonObj.layer = activeLayer;
                    }
                }
                else
                {
                    float axis = Input.GetAxis("Joy" + (controllerId + 1) + " Axis " + input.id);
                    // Trigger readings are clamped to 0..1, so -1 counts as 0 and leaves the
                    // trigger unlit, while 0.7 lights it with a bar at 0.7 width.
                    if (btn.OuyaButtonObj.name == "Left Trigger" || btn.OuyaButtonObj.name == "Right Trigger")
                    {
                        axis = Mathf.Clamp01(axis);
                    }

                    if (axis < -0.5f || axis > 0.5f)
                    {
                        btn.OuyaButtonObj.layer = activeLayer;
                        Vector3 scale = input.originalAxisObjScale;
                        scale.x *= axis;

                        if (input.axisInvertObj != null)
                        {
                            if (input.axisInvertObj.layer == buttonLayer)
                            {
                                scale.x *= -1;
                            }
                        }
                        input.axisObj.transform.localScale = scale;
                    }
                }
            }
        }

        RaycastHit hit = new RaycastHit();
        // Unlike the rollover methods, this raycast has no layer mask.
        if (Physics.Raycast(mouseRay, out hit, cam.farClipPlane))
        {
            if (hit.collider.gameObject == doneButtonObj)
            {
                doneButtonObj.layer = activeLayer;

                if (Input.GetMouseButtonDown(0))
                {
                    state = ControllerMapperState.done;
                }

                return;
            }

            // In test, clicking the test button again returns to choosing a pad button.
            if (hit.collider.gameObject == testButtonObj)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    state = ControllerMapperState.chooseOuyaButton;
                }

                return;
            }
        }
    }

    /// <summary>
    /// One mapped axis: its raw axis number and whether it is inverted.
    /// </summary>
    [System.Serializable]
    public class JsonExportAxis
    {
        public int id;
        public bool inverted;
    }

    /// <summary>
    /// One pad button, named after its object, with raw button numbers and axis entries; LitJson
    /// uses these field names as JSON keys.
    /// </summary>
    [System.Serializable]
    public class JsonExportButton
    {
        public string name;
        public List<int> buttonIds;
        public List<JsonExportAxis> axisIds;
    }

    /// <summary>
    /// Whole mapping file; ControllerManager matches files on controllerName and uid, and filename
    /// is stored so that a reloaded map is saved back to the same file.
    /// </summary>
    [System.Serializable]
    public class JsonExportMap
    {
        public int version;
        public string controllerName;
        public string uid;
        public List<JsonExportButton> buttons;

        public string filename;
    }


    /// <summary>
    /// Builds the map from the pad buttons, writes it to persistentDataPath/ControllerMappings,
    /// then re-initialises the matching controller and leaves the screen.
    /// </summary>
    private void SaveControllerMapping()
    {
        JsonExportMap json = new JsonExportMap();

        json.version = version;
        json.controllerName = controllerFullName;
        // uid gets fixed text on this path, so saved files are matched by controllerName unless a
        // caller passes that same text as uid.
        json.uid = "ONLY AVAILABLE ON OUYA!";
        json.buttons = new List<JsonExportButton>();

        foreach (ControllerMapperOuyaButtons btn in buttons)
        {
            // Pad buttons with nothing attached are left out of the file.
            if (btn.attachedInputs.Count < 1)
            {
                continue;
            }

            JsonExportButton button = new JsonExportButton();
            button.name = btn.OuyaButtonObj.name;
            button.buttonIds = new List<int>();
            button.axisIds = new List<JsonExportAxis>();

            foreach (ControllerMapperInputButtons inputBtn in btn.attachedInputs)
            {
                if (inputBtn.axisObj == null)
                {
                    button.buttonIds.Add(inputBtn.id);
                }
                else
                {
                    JsonExportAxis axis = new JsonExportAxis();
                    axis.id = inputBtn.id;
                    axis.inverted = false;

                    if (inputBtn.axisInvertObj != null)
                    {
                        // The invert flag is read from the toggle's layer: activeLayer means
                        // inverted.
                        if (inputBtn.axisInvertObj.layer == activeLayer)
                        {
                            axis.inverted = true;
                        }
                    }

                    button.axisIds.Add(axis);
                }
            }

            json.buttons.Add(button);
        }

        string path = Application.persistentDataPath + "/ControllerMappings/";
        // Path check
        if (!Directory.Exists(path))
        {
            Debug.LogWarning("No ControllerMappings folder found! (Creating) ControllerMapper " + path);
            Directory.CreateDirectory(path);
        }

        // New files are named after the controller plus a random name with its dot removed, e.g.
        // "Pad" and "abcdefgh.ijk" give "Pad_abcdefghijk"; a map loaded from a file reuses that
        // file's name and overwrites it.
        string saveAs = controllerFullName + "_" + Path.GetRandomFileName().Replace(".", string.Empty);
        if (filename != string.Empty)
        {
            saveAs = filename;
        }
        json.filename = saveAs;

        path += saveAs;

        if (File.Exists(path))
        {
            Debug.LogWarning("File already exists. Will overwrite! " + path);
        }
        else
        {
            Debug.Log("New mapping file at: " + path);
        }
        string jsonString = JsonMapper.ToJson(json);
        // The JSON text is reported to analytics before it is written to disk.
        Managers.analyticsManager.ReportNewControllerMapping(jsonString);
        File.WriteAllText(path, jsonString);

        if (Managers.controllerManager != null)
        {
            // The first controller with the mapped name is re-initialised and marked active.
            foreach (Controller controller in Managers.controllerManager.controllers)
            {
                if (controller.name != controllerFullName)
                {
                    continue;
                }

                controller.Init();
                controller.active = true;

                break;
            }

            Destroy(rootGameObj);

            // Without the editor, the state becomes controllerMappingCheck and the menu is
            // re-initialised; with the editor, the editor takes over.
            Managers.gameManager.state = GameState.controllerMappingCheck;

            if (controllerMappingEditor != null)
            {
                controllerMappingEditor.Start();
                controllerMappingEditor.rootGameObj.SetActive(true);
                Managers.gameManager.state = GameState.controllerMapperEditor;
            }
            else
            {
                Managers.menuManager.Init();
            }
        }

        if (File.Exists(path))
        {
            Debug.LogWarning("Mapping file exists " + path);
        }
    }

    /// <summary>
    /// Load mapping for ControllerMapper Editor use only
    /// </summary>
    public void LoadMapping(JsonExportMap map)
    {
        version = map.version;
        controllerFullName = map.controllerName;
        uid = map.uid;
        // -1 means not found; if no listed controller carries the map's name, loading stops here
        // with no inputs attached and the previous filename kept.
        controllerId = -1;
        // controllerId is the joystick id of the first controller in the manager's list with the
        // mapping's name.
        for (int i = 0; i < Managers.controllerManager.controllers.Count; i++)
        {
            if (Managers.controllerManager.controllers[i].name == map.controllerName)
            {
                controllerId = Managers.controllerManager.controllers[i].controllerId;
                break;
            }
        }

        if (controllerId == -1)
        {
            Debug.LogWarning("Could NOT find the controller id in LoadMapping!");
            return;
        }

        controllerFullName = map.controllerName;
        controllerName.text = controllerFullName;
        if (controllerName.text.Length > maxNameLength)
        {
            controllerName.text = controllerName.text.Substring(0, maxNameLength) + "...";
        }

        // Pad buttons are matched by object name, and each id is looked up separately among button
        // inputs and axis inputs, since a button and an axis can share a number.
        foreach (JsonExportButton btn in map.buttons)
        {
            foreach (ControllerMapperOuyaButtons ouyaBtn in buttons)
            {
                if (ouyaBtn.OuyaButtonObj.name != btn.name)
                {
                    continue;
                }

                // buttons
                foreach (int buttonId in btn.buttonIds)
                {
                    foreach (ControllerMapperInputButtons input in inputs)
                    {
                        if (input.axisObj != null)
                        {
                            continue;
                        }
                        
                        if (input.id == buttonId)
                        {
                            // Matches are appended to whatever attachedInputs already holds.
                            ouyaBtn.attachedInputs.Add(input);
                            break;
                        }
                    }
                }

                // axis
                foreach (JsonExportAxis axis in btn.axisIds)
                {
                    foreach (ControllerMapperInputButtons input in inputs)
                    {
                        if (input.axisObj == null)
                        {
                            continue;
                        }

                        if (input.id == axis.id)
                        {
                            if (axis.inverted)
                            {
                                // An inverted axis puts its toggle on activeLayer, the same flag
                                // SaveControllerMapping reads.
                                input.axisInvertObj.layer = activeLayer;
                            }
                            ouyaBtn.attachedInputs.Add(input);
                            break;
                        }
                    }
                }
            }
        }

        // Keeping the filename makes the next save overwrite this map's file.
        filename = map.filename;
        state = ControllerMapperState.chooseOuyaButton;
    }
}
