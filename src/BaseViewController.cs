using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// Base of the full-screen views: the back key (Escape) closes the view.
/// </summary>
public class BaseViewController : MonoBehaviour
{
    public virtual void Start()
    {
    }

    public virtual void Update()
    {
        // Escape is the phone's back key.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            closeScene();
        }
    }

    public virtual void closeScene()
    {
    }

    /// <summary>
    /// Copies StreamingAssets/fileName to persistentDataPath/fileName, where it can be read as a plain file.
    /// </summary>
    public IEnumerator copyFileFromAssetsToPersistent(string fileName)
    {
        string sourcePath = Path.Combine(Application.streamingAssetsPath, fileName);
        string targetPath = Path.Combine(Application.persistentDataPath, fileName);
        if (File.Exists(sourcePath))
        {
            File.Copy(sourcePath, targetPath, true);
            Debug.Log($"copyFileFromAssetsToPersistent {fileName} to {targetPath}");
        }
        else
        {
            Debug.Log($"copyFileFromAssetsToPersistent {sourcePath} not found");
        }
        yield return null;
    }
}
