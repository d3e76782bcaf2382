/*
 * Lists saved controller mappings read as JSON from the ControllerMappings folder under
 * persistentDataPath, and shows them in a text mesh, colored by whether a joystick with the same
 * name is connected. Controller input then moves the selection, opens the selected mapping in the
 * mapper scene, deletes its file, or returns to the menu. Start loads the mappings before drawing
 * the list. Update polls every controller, throttled by nextInputTime, and redraws whenever the
 * selected index changes. The mappings list and currentlySelectedId are shared by loading, drawing
 * and input handling.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using LitJson;

public class ControllerMapperEditor : MonoBehaviour
{
    /// <summary>
    /// Filled by LoadAllMappings in the order Directory.GetFiles returns; currentlySelectedId
    /// indexes into this list.
    /// </summary>
    public List<ControllerMapper.JsonExportMap> mappings;
    

    public TextMesh listTextMesh;

    /// <summary>
    /// Index of the highlighted entry; Update clamps it into 0..mappings.Count-1 after reading
    /// input.
    /// </summary>
    public int currentlySelectedId = 0;

    /// <summary>
    /// Kept across scene loads by Start, so the editor survives Application.LoadLevel; destroyed
    /// when jump is pressed.
    /// </summary>
    public GameObject rootGameObj;

    /// <summary>
    /// Time.time before which Update ignores all input; each accepted action pushes it inputTime
    /// ahead, so a held stick moves one line per 0.1 s by default.
    /// </summary>
    private float nextInputTime = 0;

    public int maxNameLength = 10;
    public float inputTime = 0.1f;

    public void Start()
    {
        DontDestroyOnLoad(rootGameObj);
        // Must run before PopulateControllerList, which reads mappings.
        LoadAllMappings();

        PopulateControllerList();
    }

    private void LoadAllMappings()
    {
        string path = Application.persistentDataPath + "/ControllerMappings/";

        // Path check
        if (!Directory.Exists(path))
        {
            Debug.LogWarning("No ControllerMappings folder found! (Creating) " + path);
            Directory.CreateDirectory(path);

            // With a freshly created folder there is nothing to read, so mappings keeps whatever
            // it held before.
            return;
        }

        if (mappings == null)
        {
            mappings = new List<ControllerMapper.JsonExportMap>();
        }
        // Clearing lets this method run again after a delete without duplicating entries.
        mappings.Clear();

        string[] fileEntries = Directory.GetFiles(path);
        foreach (string fileName in fileEntries)
        {
            // Read file
            string fileContents = File.ReadAllText(fileName);

            // Every file in the folder is parsed as a mapping; a file that is not JSON is left out.
            ControllerMapper.JsonExportMap mapping;
            try
            {
                mapping = LitJson.JsonMapper.ToObject<ControllerMapper.JsonExportMap>(fileContents);
            }
            catch (JsonException)
            {
                continue;
            }

            mappings.Add(mapping);
        }
    }

    private void PopulateControllerList()
    {
        if (Managers.controllerManager == null)
        {
            return;
        }
        if (listTextMesh == null)
        {
            Debug.LogWarning("No listTextMesh defined!");
            return;
        }

        // A mapping counts as connected only when a joystick name matches its controllerName
        // exactly.
        string[] connectedControllerArray = Input.GetJoystickNames();

        // The whole text is rebuilt on each call, one rich-text colored line per mapping.
        listTextMesh.text = string.Empty;

        for (int i=0; i < mappings.Count; i++)
        {
            string name = mappings[i].controllerName;

            bool connectedController = false;
            for (int j = 0; j < connectedControllerArray.Length; j++)
            {
                if (connectedControllerArray[j] == name)
                {
                    connectedController = true;
                    break;
                }
            }

            // Unselected entries are green if connected and maroon with " [Not connected]" if not;
            // the selected one becomes yellow or red instead.
            string col = "green";
            if (!connectedController)
            {
                col = "maroon";

                name += " [Not connected]";
            }
            if (i == currentlySelectedId)
            {
                if (connectedController)
                {
                    col = "yellow";
                }
                else
                {
                    col = "red";
                }
            }

            name = "<color=" + col + ">" + name + "</color>";

            listTextMesh.text += name + "\n";
        }
    }

    void Update()
    {
        if (Managers.controllerManager == null)
        {
            Debug.LogWarning("Managers.controllerManager not found!");
            return;
        }

        if (Time.time < nextInputTime)
        {
            return;
        }

        // Saved so a change can be detected after all controllers are read.
        int previousId = currentlySelectedId;
        // Every controller is polled, so two controllers pushing the same way in one frame move
        // the index by two before the clamp.
        foreach (Controller controller in Managers.controllerManager.controllers)
        {
            // Any of the three inputs past its dead zone increments the index, moving the
            // highlight one line further down the text.
            if (controller.stick1.y > controller.stick1DeadZone || 
                controller.dpad.y > controller.dpadDeadZone || 
                controller.stick2.y > controller.stick2DeadZone)
            {
                currentlySelectedId++;
            }

            if (controller.stick1.y < -controller.stick1DeadZone || 
                controller.dpad.y < -controller.dpadDeadZone ||
                controller.stick2.y < -controller.stick2DeadZone)
            {
                currentlySelectedId--;
            }

            // Jump tears down the editor and sets the game state to menu.
            if (controller.jump)
            {
                nextInputTime = Time.time + inputTime;
                controller.WaitForAllButtonsOff();

                Destroy(rootGameObj);
                Managers.gameManager.state = GameState.menu;
            }

            // Fire opens the selected mapping in the mapper scene, but only when a controller with
            // that name is in the controller manager's list.
            if (controller.fire && mappings.Count > 0)
            {
                // Stick input in this frame may have moved the selection past the end of the list.
                currentlySelectedId = Mathf.Clamp(currentlySelectedId, 0, mappings.Count - 1);
                bool connectedController = false;
                // This check uses the controller manager's names, not Input.GetJoystickNames as
                // the list drawing does.
                for (int j = 0; j < Managers.controllerManager.controllers.Count; j++)
                {
                    if (Managers.controllerManager.controllers[j].name == mappings[currentlySelectedId].controllerName)
                    {
                        connectedController = true;
                        break;
                    }
                }

                if (!connectedController)
                {
                    Debug.LogWarning("Controller not connected for editing! " + mappings[currentlySelectedId].controllerName);
                    return;
                }

                Managers.gameManager.state = GameState.controllerMapping;
                nextInputTime = Time.time + inputTime;
                Application.LoadLevel("ControllerMapper 01");
            }

            // delete button
            if (controller.ouya_U && mappings.Count > 0)
            {
                currentlySelectedId = Mathf.Clamp(currentlySelectedId, 0, mappings.Count - 1);
                string path = Application.persistentDataPath + "/ControllerMappings/";
                // Path check
                if (!Directory.Exists(path))
                {
                    Debug.LogWarning("No ControllerMappings folder found! (Creating) ControllerMapper " + path);
                    Directory.CreateDirectory(path);
                }

                if (File.Exists(path + mappings[currentlySelectedId].filename))
                {
                    Debug.Log("Delete: " + path + mappings[currentlySelectedId].filename);
                    File.Delete(path + mappings[currentlySelectedId].filename);

                    // reset
                    currentlySelectedId = 0;
                    // Selection resets to the first entry and the list is reloaded from disk and
                    // redrawn, so indices match the remaining files.
                    LoadAllMappings();
                    PopulateControllerList();

                    // update all config
                    Managers.controllerManager.CheckAllControllerMappings();
                }
                else
                {
                    Debug.LogWarning("File does NOT exist! " + path + mappings[currentlySelectedId].filename);
                }

                // The throttle is set whether or not the file existed.
                nextInputTime = Time.time + inputTime;
            }
        }


        // With an empty list, Clamp(x, 0, -1) gives 0 for a negative x and -1 otherwise; neither is in
        // range for mappings.
        currentlySelectedId = Mathf.Clamp(currentlySelectedId, 0, mappings.Count - 1);

        // Redraw only on a change; the throttle makes a held input step once per inputTime.
        if (currentlySelectedId != previousId)
        {
            PopulateControllerList();
            nextInputTime = Time.time + inputTime;
        }
    }

}
