using SaveIt;
using SaveIt.TableSerializer;
using UnityEngine;

/// <summary>
/// This example component demonstrates how to perform very rudimentary quicksave and quickload of your scene using SaveIt.
/// To save the current scene, simply use SaveIt to call SceneLoadSaveComponent.SaveScene(saveName).
/// To load a scene, simply use SaveIt to call SceneLoadSaveComponent.LoadScene(saveName).
/// </summary>
[AddComponentMenu("SaveIt/Quicksave and Quickload")]
public class SceneLoadSaveComponent : MonoBehaviour
{
    /// <summary>
    /// Set to enable quick save and quick load.
    /// </summary>
    public bool EnableQuickLoadAndSave = true;

    /// <summary>
    /// The name of the quick save.
    /// </summary>
    public string QuickSaveName = "QuickSave"; //< The save name of the quick save

    /// <summary>
    /// The key assigned to quick save.
    /// </summary>
    public KeyCode QuickSaveKey = KeyCode.F6; //< The key assigned to quick save

    /// <summary>
    /// The key assigned to quick load.
    /// </summary>
    public KeyCode QuickLoadKey = KeyCode.F9; //< The key assigned to quick load

    /// <summary>
    /// True to compress scene files when loading or saving. Turning this off helps debugging.
    /// </summary>
    public bool UseCompression;

    /// <summary>
    /// Handles input for load and save
    /// </summary>
    private void OnGUI()
    {
        if (EnableQuickLoadAndSave)
        {
            // OnGUI can run several times in one frame, and GetKeyDown stays true for that whole
            // frame, so isKeyDown keeps one press to one save or load. Save wins if both keys go
            // down in the same frame.
            if (Input.GetKeyDown(QuickSaveKey) && !isKeyDown)
            {
                isKeyDown = true;
                SaveScene(QuickSaveName);
            }
            else if (Input.GetKeyDown(QuickLoadKey) && !isKeyDown)
            {
                isKeyDown = true;
                LoadScene(QuickSaveName);
            }

            // Releasing either key clears the flag, whichever key set it.
            if (Input.GetKeyUp(QuickSaveKey) && isKeyDown)
            {
                isKeyDown = false;
            }
            else if (Input.GetKeyUp(QuickLoadKey) && isKeyDown)
            {
                isKeyDown = false;
            }
        }
    }

    /// <summary>
    /// Saves the scene with the specified save name.
    /// </summary>
    /// <param name="saveName">Name of the save.</param>
    public void SaveScene(string saveName)
    {
        SaveContext saveContext = new SaveContext(new Smart(saveName) {UseCompression = UseCompression});

        Scene.Save(saveContext);
        // Flush comes after Scene.Save so the context holds everything the scene wrote.
        saveContext.Flush();
    }

    /// <summary>
    /// Loads the scene with the specified save name.
    /// </summary>
    /// <param name="saveName">Name of the save.</param>
    public void LoadScene(string saveName)
    {
        // Compression comes from the current field value, so changing UseCompression between a
        // save and its load changes how the save is read.
        LoadContext loadContext = new LoadContext(new Smart(saveName) { UseCompression = UseCompression });
        
        Scene.Load(loadContext);
    }

    /// <summary>
    /// Shared by both keys. It is true from a handled key press until either key is released.
    /// </summary>
    bool isKeyDown;
}
