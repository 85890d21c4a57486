// Stand-in for the Time of Day sky renderer (TOD_Sky): the sky in the scene and its cycle's hour, nothing drawn.
using UnityEngine;

public class TOD_Sky : MonoBehaviour
{
    public TOD_CycleParameters Cycle = new TOD_CycleParameters();

    public static TOD_Sky Instance
    {
        get { return FindObjectOfType<TOD_Sky>(); }
    }
}

public class TOD_CycleParameters
{
    public float Hour;
}
