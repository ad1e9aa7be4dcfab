/*
 * Instance returns the stored field, or a new PointsService when the field is null or destroyed.
 */
using UnityEngine;
using DorvaVia;

public class PointsService : MonoBehaviour {

    private static PointsService instance;

    public static PointsService Instance
    {
        get
        {
            if (!instance)
            {
                return new PointsService();
            }
            return instance;
        }
    }
}
