namespace Fenlefen.Utilities
{
    /// <summary>
    /// The order of the rotation components.
    /// </summary>
    public enum RotateOrder
    {
        XYZ,
        XZY,
        YXZ,
        YZX,
        ZXY,
        ZYX
    }
}
