namespace JalroRen.Graphics.Common
{
    /// <summary>
    /// Depth buffer a custom pass draws into (RenderPassManager maps it to the pipeline's own).
    /// </summary>
    public enum TargetBuffer
    {
        None,
        Camera,
        Custom
    }

    /// <summary>
    /// Depth comparison a draw-renderers pass uses (RenderPassManager maps it to CompareFunction).
    /// </summary>
    public enum DepthTest
    {
        Disabled,
        Never,
        Less,
        Equal,
        LessEqual,
        Greater,
        NotEqual,
        GreaterEqual,
        Always
    }
}
