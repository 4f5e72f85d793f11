// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Runtime, .Geometry, .GraphicsInterface, .Colors): not AutoCAD,
// only the types and members that the plug-in calls. Geometry computes for real.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Runtime
{
	[Flags]
	public enum CommandFlags { Modal = 0, Transparent = 1, UsePickSet = 2 }

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class CommandMethodAttribute : Attribute
	{
		public CommandMethodAttribute(string globalName) : this(globalName, CommandFlags.Modal) { }
		public CommandMethodAttribute(string globalName, CommandFlags flags) { GlobalName = globalName; Flags = flags; }
		public string GlobalName { get; }
		public CommandFlags Flags { get; }
	}

	public interface IExtensionApplication
	{
		void Initialize();
		void Terminate();
	}

	public class Exception : System.Exception
	{
		/// <summary>
		/// This stub exception carries only a message; AutoCAD's Runtime.Exception also carries an
		/// ErrorStatus.
		/// </summary>
		public Exception(string message) : base(message) { }
	}

	public sealed class RXClass
	{
		/// <summary>
		/// The stub takes the .NET type name, so a Line gives "Line", whereas AutoCAD gives its
		/// ObjectARX class name, such as "AcDbLine".
		/// </summary>
		internal RXClass(Type type) { Name = type.Name; }
		public string Name { get; }
	}

	public class RXObject
	{
		private static readonly Dictionary<Type, RXClass> classes = new Dictionary<Type, RXClass>();
		public static RXClass GetClass(Type type)
		{
			lock (classes)
			{
				if (!classes.TryGetValue(type, out RXClass c)) classes[type] = c = new RXClass(type);
				return c;
			}
		}
	}
}

namespace Autodesk.AutoCAD.Colors
{
	public enum ColorMethod { ByLayer = 192, ByBlock, ByColor, ByAci }
}

namespace Autodesk.AutoCAD.Geometry
{
	public struct Point2d
	{
		public Point2d(double x, double y) { X = x; Y = y; }
		public double X { get; }
		public double Y { get; }
		public override string ToString() => FormattableString.Invariant($"({X},{Y})");
	}

	public struct Vector3d
	{
		public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
		public double X { get; }
		public double Y { get; }
		public double Z { get; }
		public static Vector3d ZAxis => new Vector3d(0, 0, 1);
	}

	public struct Point3d : IEquatable<Point3d>
	{
		public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
		public double X { get; }
		public double Y { get; }
		public double Z { get; }
		public Point3d TransformBy(Matrix3d m) => m.Apply(this);
		public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static bool operator ==(Point3d a, Point3d b) => a.Equals(b);
		public static bool operator !=(Point3d a, Point3d b) => !a.Equals(b);
		public bool Equals(Point3d o) => X == o.X && Y == o.Y && Z == o.Z;
		public override bool Equals(object obj) => obj is Point3d p && Equals(p);
		public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() * 31 ^ Z.GetHashCode() * 17;
		public override string ToString() => FormattableString.Invariant($"({X},{Y},{Z})");
	}

	public sealed class Line3d
	{
		public Line3d(Point3d start, Point3d end) { StartPoint = start; EndPoint = end; }
		public Point3d StartPoint { get; }
		public Point3d EndPoint { get; }
	}

	/// <summary>A 4x4 affine transform, row-major.</summary>
	public struct Matrix3d
	{
		private readonly double[] m;
		private Matrix3d(double[] values) { m = values; }
		private double[] M => m ?? new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
		public static Matrix3d Identity => new Matrix3d(null);

		public static Matrix3d Displacement(Vector3d v) =>
			new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

		public static Matrix3d Scaling(double s, Point3d c) =>
			new Matrix3d(new double[] { s, 0, 0, c.X * (1 - s), 0, s, 0, c.Y * (1 - s), 0, 0, s, c.Z * (1 - s), 0, 0, 0, 1 });

		/// <summary>Rotation about an axis through a point (Rodrigues' formula).</summary>
		public static Matrix3d Rotation(double angle, Vector3d axis, Point3d c)
		{
			double len = Math.Sqrt(axis.X * axis.X + axis.Y * axis.Y + axis.Z * axis.Z);
			double x = axis.X / len, y = axis.Y / len, z = axis.Z / len, cos = Math.Cos(angle), sin = Math.Sin(angle), t = 1 - cos;
			var r = new Matrix3d(new double[] {
				t * x * x + cos, t * x * y - sin * z, t * x * z + sin * y, 0,
				t * x * y + sin * z, t * y * y + cos, t * y * z - sin * x, 0,
				t * x * z - sin * y, t * y * z + sin * x, t * z * z + cos, 0,
				0, 0, 0, 1 });
			return Displacement(new Vector3d(c.X, c.Y, c.Z)) * r * Displacement(new Vector3d(-c.X, -c.Y, -c.Z));
		}

		/// <summary>Reflection in a line (in the XY plane through the line, perpendicular to it).</summary>
		public static Matrix3d Mirroring(Line3d line)
		{
			double dx = line.EndPoint.X - line.StartPoint.X, dy = line.EndPoint.Y - line.StartPoint.Y, len2 = dx * dx + dy * dy;
			double a = (dx * dx - dy * dy) / len2, b = 2 * dx * dy / len2;
			var r = new Matrix3d(new double[] { a, b, 0, 0, b, -a, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });
			Point3d p = line.StartPoint;
			return Displacement(new Vector3d(p.X, p.Y, p.Z)) * r * Displacement(new Vector3d(-p.X, -p.Y, -p.Z));
		}

		public static Matrix3d operator *(Matrix3d a, Matrix3d b)
		{
			double[] x = a.M, y = b.M, r = new double[16];
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					for (int k = 0; k < 4; k++)
						r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
			return new Matrix3d(r);
		}

		/// <summary>Inverse by Gauss-Jordan elimination.</summary>
		public Matrix3d Inverse()
		{
			double[] a = (double[])M.Clone(), inv = Identity.M;
			for (int c = 0; c < 4; c++)
			{
				int p = c;
				for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r * 4 + c]) > Math.Abs(a[p * 4 + c])) p = r;
				if (Math.Abs(a[p * 4 + c]) < 1e-12) throw new Runtime.Exception("eDegenerateGeometry");
				for (int k = 0; k < 4; k++)
				{
					double t = a[c * 4 + k]; a[c * 4 + k] = a[p * 4 + k]; a[p * 4 + k] = t;
					t = inv[c * 4 + k]; inv[c * 4 + k] = inv[p * 4 + k]; inv[p * 4 + k] = t;
				}
				double d = a[c * 4 + c];
				for (int k = 0; k < 4; k++) { a[c * 4 + k] /= d; inv[c * 4 + k] /= d; }
				for (int r = 0; r < 4; r++)
				{
					if (r == c) continue;
					double f = a[r * 4 + c];
					for (int k = 0; k < 4; k++) { a[r * 4 + k] -= f * a[c * 4 + k]; inv[r * 4 + k] -= f * inv[c * 4 + k]; }
				}
			}
			return new Matrix3d(inv);
		}

		internal Point3d Apply(Point3d p)
		{
			double[] x = M;
			return new Point3d(x[0] * p.X + x[1] * p.Y + x[2] * p.Z + x[3], x[4] * p.X + x[5] * p.Y + x[6] * p.Z + x[7], x[8] * p.X + x[9] * p.Y + x[10] * p.Z + x[11]);
		}
	}
}

namespace Autodesk.AutoCAD.GraphicsInterface
{
	public abstract class Drawable { }

	public class WorldGeometry
	{
		public List<Drawable> Drawn { get; } = new List<Drawable>();
		/// <summary>
		/// The stub only appends each drawable to Drawn and returns true; AutoCAD's WorldGeometry
		/// has no such list and renders the object.
		/// </summary>
		public bool Draw(Drawable value) { Drawn.Add(value); return true; }
	}

	public abstract class WorldDraw
	{
		public WorldGeometry Geometry { get; } = new WorldGeometry();
	}
}
