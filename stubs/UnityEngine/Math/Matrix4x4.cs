// Stand-in for the Unity engine: Matrix4x4 (column-major 4x4 floats, held as a value).
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public struct Matrix4x4
    {
        [InlineArray(16)] struct Cells { float e; }
        Cells m;

        public float this[int row, int column] { get => m[column * 4 + row]; set => m[column * 4 + row] = value; }

        public static Matrix4x4 identity { get { var r = new Matrix4x4(); r[0, 0] = r[1, 1] = r[2, 2] = r[3, 3] = 1; return r; } }
    }
}
