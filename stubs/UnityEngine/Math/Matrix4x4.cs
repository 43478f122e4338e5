// Stand-in for the Unity engine: Matrix4x4 (column-major 4x4 floats; TRS, products, inverse).
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public struct Matrix4x4
    {
        [InlineArray(16)] struct Cells { float e; }
        Cells m;

        public float this[int row, int column] { get => m[column * 4 + row]; set => m[column * 4 + row] = value; }

        public float m00 { get => this[0, 0]; set => this[0, 0] = value; } public float m01 { get => this[0, 1]; set => this[0, 1] = value; } public float m02 { get => this[0, 2]; set => this[0, 2] = value; } public float m03 { get => this[0, 3]; set => this[0, 3] = value; }
        public float m10 { get => this[1, 0]; set => this[1, 0] = value; } public float m11 { get => this[1, 1]; set => this[1, 1] = value; } public float m12 { get => this[1, 2]; set => this[1, 2] = value; } public float m13 { get => this[1, 3]; set => this[1, 3] = value; }
        public float m20 { get => this[2, 0]; set => this[2, 0] = value; } public float m21 { get => this[2, 1]; set => this[2, 1] = value; } public float m22 { get => this[2, 2]; set => this[2, 2] = value; } public float m23 { get => this[2, 3]; set => this[2, 3] = value; }
        public float m30 { get => this[3, 0]; set => this[3, 0] = value; } public float m31 { get => this[3, 1]; set => this[3, 1] = value; } public float m32 { get => this[3, 2]; set => this[3, 2] = value; } public float m33 { get => this[3, 3]; set => this[3, 3] = value; }

        public static Matrix4x4 identity { get { var r = new Matrix4x4(); r[0, 0] = r[1, 1] = r[2, 2] = r[3, 3] = 1; return r; } }

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            var r = identity;
            Vector3 c0 = q * new Vector3(s.x, 0, 0), c1 = q * new Vector3(0, s.y, 0), c2 = q * new Vector3(0, 0, s.z);
            r[0, 0] = c0.x; r[1, 0] = c0.y; r[2, 0] = c0.z;
            r[0, 1] = c1.x; r[1, 1] = c1.y; r[2, 1] = c1.z;
            r[0, 2] = c2.x; r[1, 2] = c2.y; r[2, 2] = c2.z;
            r[0, 3] = pos.x; r[1, 3] = pos.y; r[2, 3] = pos.z;
            return r;
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var r = new Matrix4x4();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
            return r;
        }

        float Row(int i, Vector3 v, float w) => this[i, 0] * v.x + this[i, 1] * v.y + this[i, 2] * v.z + this[i, 3] * w;
        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(Row(0, p, 1), Row(1, p, 1), Row(2, p, 1));
        public Vector3 MultiplyVector(Vector3 v) => new Vector3(Row(0, v, 0), Row(1, v, 0), Row(2, v, 0));
        public Vector3 MultiplyPoint(Vector3 p) => MultiplyPoint3x4(p) / Row(3, p, 1);

        public Matrix4x4 inverse
        {
            get
            {
                var a = new double[4, 8];
                for (int i = 0; i < 4; i++) { for (int j = 0; j < 4; j++) a[i, j] = this[i, j]; a[i, 4 + i] = 1; }
                for (int c = 0; c < 4; c++)
                {
                    int p = c;
                    for (int i = c + 1; i < 4; i++) if (System.Math.Abs(a[i, c]) > System.Math.Abs(a[p, c])) p = i;
                    if (System.Math.Abs(a[p, c]) < 1e-12) return new Matrix4x4();
                    for (int j = 0; j < 8; j++) (a[c, j], a[p, j]) = (a[p, j], a[c, j]);
                    double d = a[c, c];
                    for (int j = 0; j < 8; j++) a[c, j] /= d;
                    for (int i = 0; i < 4; i++)
                        if (i != c) { double f = a[i, c]; for (int j = 0; j < 8; j++) a[i, j] -= f * a[c, j]; }
                }
                var r = new Matrix4x4();
                for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) r[i, j] = (float)a[i, 4 + j];
                return r;
            }
        }
    }
}
