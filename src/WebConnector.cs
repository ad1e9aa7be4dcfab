using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class WebConnector : MonoBehaviour {

  /// <summary>
  /// One queued request with its callback. called marks that a coroutine has started for it, and
  /// response holds the text after a successful reply.
  /// </summary>
  public class WWWData
  {
    public string url;
    public byte[] postData;
    public Dictionary<string,string> headers;
    public Action<string> onResponse;
    public bool called;
    public string response;
  }

  /// <summary>
  /// Static, so MakeCall can queue requests before an instance exists; they start once a
  /// WebConnector runs Update.
  /// </summary>
  private static List<WWWData> WWWQueue = new List<WWWData>();

  private Action<string> OnResponse;
  private static WebConnector instance;

  /// <summary>
  /// Keeps one instance across scene loads. A second instance destroys its own GameObject straight
  /// away.
  /// </summary>
  private void Awake()
  {
    if (instance)
    {
      DestroyImmediate(this.gameObject);
      return;
    }
    instance = this;
    DontDestroyOnLoad(this.gameObject);
  }
	
  public static WebConnector Get()
  {
    return instance;
  }


  private void Update()
  {
    foreach (WWWData wwwD in WWWQueue)
    {
      if (!wwwD.called)
      {
        StartCoroutine(GetNewDataCall(wwwD));
      }
    }
  }

    public static void MakeCall(string url, Action<string> onResponse = null, byte[] postData = null, Dictionary<string, string> headers = null)
    {
        WWWData wwwD = new WWWData { url = url, onResponse = onResponse, postData = postData, headers = headers, called = false, response = string.Empty };
        
        WWWQueue.Add(wwwD);
        
    }

	protected IEnumerator GetNewDataCall(WWWData data)
	{
		WWW request = new WWW(data.url, data.postData, data.headers);
		// Set before the first yield, so the coroutine marks the entry in the same Update that
		// started it and later frames do not start it again.
		data.called = true;
		yield return request;
		// A non-empty error means the request failed; then neither the response nor the callback
		// is set.
		if (string.IsNullOrEmpty (request.error)) {
			data.response = request.text;
			if (data.onResponse != null) {
				data.onResponse (request.text);
			}
		}
	}
}
