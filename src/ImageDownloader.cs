/*
 * Downloads an image on a throwaway GameObject. Each static GetImageByUrl creates a new object
 * with this component, starts a download coroutine on it and subscribes the optional finish
 * handler. One overload shows the result in a UI Image as a centred sprite and can also write it
 * to disk as PNG. The other passes the raw texture to a callback. In both cases OnDownloadFinished
 * then raises the event and destroys the helper object.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System;

public class ImageDownloader : MonoBehaviour {
    
    public delegate void OnDownloadFinishDelegate();
    public event OnDownloadFinishDelegate OnDownloadFinish;
    
    public static void GetImageByUrl(string imageURL, Image ImageCallBack, OnDownloadFinishDelegate OnFinishEvent = null, bool saveImage = false, string path = "")
    {
        ImageDownloader newImageDownloader = new GameObject().AddComponent<ImageDownloader>();
        newImageDownloader.getImageByUrl(imageURL, ImageCallBack, saveImage, path);

        // Subscribing after the coroutine has started still works, because the coroutine first
        // yields on the request, so the event cannot fire before this line runs.
        if (OnFinishEvent != null)
        {
            newImageDownloader.OnDownloadFinish += OnFinishEvent;
        }
    }

    public static void GetImageByUrl(string imageURL, Action<Texture2D> CallBack, OnDownloadFinishDelegate OnFinishEvent = null) {
        ImageDownloader newImageDownloader = new GameObject().AddComponent<ImageDownloader>();
        newImageDownloader.getImageByUrl(imageURL, CallBack);

        if (OnFinishEvent != null) {
            newImageDownloader.OnDownloadFinish += OnFinishEvent;
        }
    }

    protected void getImageByUrl(string imageURL, Image ImageCallBack, bool saveImage = false, string path = "")
    {
        StartCoroutine(DownloadImage(imageURL, ImageCallBack, saveImage, path));
    }

    protected void getImageByUrl(string imageURL, Action<Texture2D> CallBack) {
        StartCoroutine(DownloadImage(imageURL, CallBack));
    }

    protected void OnDownloadFinished() {
        if (OnDownloadFinish != null) {
            OnDownloadFinish();
        }

        Destroy(this.gameObject);
    }

    /// <summary>
    /// Encodes the texture as PNG and overwrites any file at path; an exception is logged and
    /// swallowed, so a failed write does not stop the download flow.
    /// </summary>
    protected void SaveImage(string path, Image profileImg, Texture2D texture) {
        try {
            byte[] bytes = texture.EncodeToPNG();
            File.WriteAllBytes(path, bytes);
        }
        catch(Exception e) {
            Debug.LogError("Image couldn't save. Error: " + e.Message);
        }
    }

    IEnumerator DownloadImage(string url, Image ImageCallBack, bool saveImage = false, string path = "")
    {
        Texture2D texture = null;
        WWW www = new WWW(url);
        yield return www;
        // Counts as success only when the request is done, progress has reached 1 and the error is
        // empty or null.
        if (www.isDone && www.progress == 1f && (www.error == string.Empty || www.error == null)) {
            if (www.texture == null) {
                Debug.LogError("Texture is null.");
            }
            else {
                texture = www.texture;
                if (ImageCallBack == null) {
                    Debug.LogError("Callback is null.");
                    Destroy(this.gameObject);
                }
                else {
                    // The sprite covers the whole texture with its pivot at the centre, and the
                    // white colour shows it untinted.
                    ImageCallBack.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    ImageCallBack.color = Color.white;
                }
            }
        }
        else {
            Debug.LogError("IsDone: " + www.isDone);
            Debug.LogError("Progress: " + www.progress);
            Debug.LogError("Error is empty: " + (www.error == string.Empty));
            Debug.LogError("Error is null: " + (www.error == null));
        }
        www.Dispose();

        OnDownloadFinished();

        // Still runs after OnDownloadFinished, because Destroy waits until the end of the frame.
        // A failed download saves nothing, so a good image already at the path stays.
        if (saveImage && texture != null)
        {
            SaveImage(path, ImageCallBack, texture);
        }
    }

    IEnumerator DownloadImage(string url, Action<Texture2D> CallBack) {
        WWW www = new WWW(url);
        yield return www;
        CallBack(www.texture);
        www.Dispose();
        OnDownloadFinished();
    }
}
