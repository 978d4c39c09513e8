using OpenTK.Graphics.OpenGL;

namespace CgNet.GL
{
    /// <summary>
    /// This provides a simplified way of indicating the type of shader that is being used, at a GPU class level.
    /// </summary>
    public enum ProfileClass
    {
        /// <summary>
        /// A vertex program
        /// </summary>
        Vertex = 8,

        /// <summary>
        /// A fragment program
        /// </summary>
        Fragment = 9,

        /// <summary>
        /// A geometry program
        /// </summary>
        Geometry = 10,

        /// <summary>
        /// A tessellation control program
        /// </summary>
        TessellationControl = 11,

        /// <summary>
        /// A tessellation evaluation program
        /// </summary>
        TessellationEvaluation = 12,
    }
}
