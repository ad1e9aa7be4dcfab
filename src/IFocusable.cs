/*
 * Contract for any component that can be told to close itself.
 */
using UnityEngine;

public interface IFocusable
{
	void Close();
}
