// Stand-in for Unity.Mathematics.math (Unity.Mathematics package): the one function src calls.
#pragma warning disable CS8981 // the package names the class in lower case

namespace Unity.Mathematics
{
    public static class math
    {
        /// <summary>Reciprocal, 1 / x.</summary>
        public static float rcp(float x) => 1f / x;
    }
}
