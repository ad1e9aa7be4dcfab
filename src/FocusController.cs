/*
 * Keeps one persistent instance holding a stack of focusable objects and closes the topmost one
 * when Escape is released.
 */
using System.Collections.Generic;
using UnityEngine;

public class FocusController : MonoBehaviour
{
    private static FocusController instance;
    List<IFocusable> stack = new List<IFocusable>();

    void Awake()
    {
        // The first instance survives scene loads; any later copy destroys its whole GameObject.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    public static FocusController Instance
    {
        get
        {
            return instance;
        }
    }

    public void Push(IFocusable focusObj)
    {
        stack.Add(focusObj);
    }

    public void Remove(IFocusable focusObj)
    {
        stack.Remove(focusObj);
    }

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            // Only the top entry is closed, and it is not removed here. A null on top blocks
            // closing anything below it.
            if (stack.Count > 0 && stack[stack.Count - 1] != null)
            {
                stack[stack.Count - 1].Close();
            }
        }
    }
}
