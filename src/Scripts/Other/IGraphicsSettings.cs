namespace JalroRen.Graphics.Common
{
    /// <summary>
    /// Marks the graphics settings panel (GraphicsSettings); nothing is called through it.
    /// </summary>
    public interface IGraphicsSettings
    {
    }
}
