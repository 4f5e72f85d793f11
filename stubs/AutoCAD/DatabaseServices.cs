// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices: not AutoCAD, an in-memory drawing (symbol tables,
// blocks with their entities, xref blocks, transactions) with only the members that the plug-in calls.
// Transactions here do not roll back: what is changed stays changed, committed or not.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
	public enum OpenMode { ForRead, ForWrite, ForNotify }
	public enum AttachmentPoint { TopLeft = 1, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight, BaseLeft = 10 }
	public enum XrefStatus { NotAnXref, Resolved, Unloaded, Unreferenced, FileNotFound, Unresolved }

	public struct ObjectId : IEquatable<ObjectId>
	{
		internal ObjectId(DBObject obj) { Object = obj; }
		internal DBObject Object { get; }
		public static ObjectId Null => default(ObjectId);
		public bool IsNull => Object == null;
		public Database Database => Object?.Database;
		public RXClass ObjectClass => RXObject.GetClass(Object.GetType());
		/// <summary>
		/// This is a plain long, 0 for a null id, where AutoCAD returns a Handle structure.
		/// </summary>
		public long Handle => Object?.Handle ?? 0;
		/// <summary>
		/// The mode is ignored and no transaction is needed, so the object comes back as it is;
		/// AutoCAD opens it through the top transaction and throws when none is active.
		/// </summary>
		public DBObject GetObject(OpenMode mode)
		{
			if (Object == null) throw new Runtime.Exception("eNullObjectId");
			return Object;
		}
		public bool Equals(ObjectId other) => ReferenceEquals(Object, other.Object);
		public override bool Equals(object obj) => obj is ObjectId o && Equals(o);
		public override int GetHashCode() => Object?.GetHashCode() ?? 0;
		public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
		public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
		public override string ToString() => "(" + Handle + ")";
	}

	public class ObjectIdCollection : IEnumerable
	{
		private readonly List<ObjectId> ids = new List<ObjectId>();
		public int Add(ObjectId id) { ids.Add(id); return ids.Count - 1; }
		public int Count => ids.Count;
		public ObjectId this[int index] => ids[index];
		public IEnumerator GetEnumerator() => ids.GetEnumerator();
	}

	public abstract class DBObject : Drawable, IDisposable
	{
		public Database Database { get; internal set; }
		public long Handle { get; internal set; }
		public ObjectId ObjectId => Database == null ? ObjectId.Null : new ObjectId(this);
		/// <summary>
		/// This does nothing, unlike AutoCAD, where disposing closes an opened object or frees one
		/// never added to a database.
		/// </summary>
		public void Dispose() { }
	}

	public struct Extents3d
	{
		public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
		public Point3d MinPoint { get; }
		public Point3d MaxPoint { get; }
	}

	public abstract class Entity : DBObject
	{
		private string layer = "0";
		public string Layer
		{
			get => layer;
			set
			{
				if (Database != null && !Database.Layers.Has(value)) throw new Runtime.Exception("eKeyNotFound");
				layer = value;
			}
		}
		public ObjectId LayerId
		{
			get => Database != null && Database.Layers.Has(layer) ? Database.Layers[layer] : ObjectId.Null;
			set => Layer = ((LayerTableRecord)value.GetObject(OpenMode.ForRead)).Name;
		}
		public bool IsHighlighted { get; private set; }
		public void Highlight() { IsHighlighted = true; }
		public void Unhighlight() { IsHighlighted = false; }
		/// <summary>The defining points, as the host prints them.</summary>
		public abstract IList<Point3d> Points { get; }
		public abstract void TransformBy(Matrix3d transform);
		public virtual Extents3d GeometricExtents
		{
			get
			{
				IList<Point3d> p = Points;
				if (p.Count == 0) throw new Runtime.Exception("eInvalidExtents");
				return new Extents3d(new Point3d(p.Min(q => q.X), p.Min(q => q.Y), p.Min(q => q.Z)), new Point3d(p.Max(q => q.X), p.Max(q => q.Y), p.Max(q => q.Z)));
			}
		}
	}

	public class Line : Entity
	{
		public Line() { }
		public Line(Point3d start, Point3d end) { StartPoint = start; EndPoint = end; }
		public Point3d StartPoint { get; set; }
		public Point3d EndPoint { get; set; }
		public double Thickness { get; set; }
		public override IList<Point3d> Points => new[] { StartPoint, EndPoint };
		public override void TransformBy(Matrix3d m) { StartPoint = StartPoint.TransformBy(m); EndPoint = EndPoint.TransformBy(m); }
	}

	public class Polyline : Entity
	{
		private readonly List<Point2d> vertices = new List<Point2d>();
		private readonly List<double[]> widths = new List<double[]>();
		public bool Closed { get; set; }
		public int NumberOfVertices => vertices.Count;
		/// <summary>
		/// The bulge is dropped, so every segment stays straight, unlike AutoCAD, which keeps a
		/// bulge for each vertex.
		/// </summary>
		public void AddVertexAt(int index, Point2d point, double bulge, double startWidth, double endWidth)
		{
			vertices.Insert(index, point);
			widths.Insert(index, new[] { startWidth, endWidth });
		}
		public Point2d GetPoint2dAt(int index) => vertices[index];
		public double GetStartWidthAt(int index) => widths[index][0];
		public double GetEndWidthAt(int index) => widths[index][1];
		public void SetStartWidthAt(int index, double width) => widths[index][0] = width;
		public void SetEndWidthAt(int index, double width) => widths[index][1] = width;
		/// <summary>Reads the width all segments share (-1 when they differ); setting it sets every width.</summary>
		public double ConstantWidth
		{
			get => widths.SelectMany(w => w).Distinct().Count() == 1 ? widths[0][0] : -1;
			set { foreach (double[] w in widths) w[0] = w[1] = value; }
		}
		public override IList<Point3d> Points => vertices.Select(v => new Point3d(v.X, v.Y, 0)).ToList();
		/// <summary>
		/// Only the vertices move. Widths stay as they were under a scaling transform, unlike
		/// AutoCAD, which scales them.
		/// </summary>
		public override void TransformBy(Matrix3d m)
		{
			for (int i = 0; i < vertices.Count; i++)
			{
				Point3d p = new Point3d(vertices[i].X, vertices[i].Y, 0).TransformBy(m);
				vertices[i] = new Point2d(p.X, p.Y);
			}
		}
	}

	public class DBText : Entity
	{
		public string TextString { get; set; } = "";
		public Point3d Position { get; set; }
		public Point3d AlignmentPoint { get; set; }
		public double Height { get; set; } = 2.5;
		public double WidthFactor { get; set; } = 1.0;
		public double Rotation { get; set; }
		public double Oblique { get; set; }
		public AttachmentPoint Justify { get; set; } = AttachmentPoint.BaseLeft;
		public ObjectId TextStyleId { get; set; }
		/// <summary>Each character is taken as wide as the height times the width factor.</summary>
		public override IList<Point3d> Points
		{
			get
			{
				double w = TextString.Length * Height * WidthFactor;
				Point3d end = new Point3d(Position.X + w * Math.Cos(Rotation), Position.Y + w * Math.Sin(Rotation), Position.Z);
				Point3d top = new Point3d(end.X - Height * Math.Sin(Rotation), end.Y + Height * Math.Cos(Rotation), Position.Z);
				return new[] { Position, end, top };
			}
		}
		/// <summary>
		/// Only the two points move, and Height and Rotation stay unchanged. In AutoCAD, scaling or
		/// rotating text changes both.
		/// </summary>
		public override void TransformBy(Matrix3d m) { Position = Position.TransformBy(m); AlignmentPoint = AlignmentPoint.TransformBy(m); }
	}

	public class BlockReference : Entity
	{
		public BlockReference(Point3d position, ObjectId blockTableRecord) { Position = position; BlockTableRecord = blockTableRecord; }
		public Point3d Position { get; set; }
		public ObjectId BlockTableRecord { get; }
		/// <summary>
		/// The extents shrink to the insertion point alone, and a transform moves only that point.
		/// In AutoCAD, the extents cover the block's contents, and a transform also sets the
		/// reference's scale and rotation.
		/// </summary>
		public override IList<Point3d> Points => new[] { Position };
		public override void TransformBy(Matrix3d m) { Position = Position.TransformBy(m); }
	}

	public abstract class SymbolTableRecord : DBObject
	{
		private string name = "";
		public string Name
		{
			get => name;
			set
			{
				if (Owner != null && Owner.Has(value) && Owner[value] != ObjectId) throw new Runtime.Exception("eDuplicateRecordName");
				name = value;
			}
		}
		internal SymbolTable Owner { get; set; }
	}

	public class LayerTableRecord : SymbolTableRecord
	{
		private bool frozen;
		public bool IsOff { get; set; }
		public bool IsLocked { get; set; }
		public bool IsFrozen
		{
			get => frozen;
			set
			{
				if (value && Database != null && Database.Clayer == ObjectId) throw new Runtime.Exception("eInvalidLayer");
				frozen = value;
			}
		}
	}

	public class TextStyleTableRecord : SymbolTableRecord { }

	public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
	{
		public const string ModelSpace = "*Model_Space";
		private readonly List<Entity> entities = new List<Entity>();
		public bool IsFromExternalReference { get; set; }
		public XrefStatus XrefStatus { get; set; }
		public ObjectId AppendEntity(Entity entity)
		{
			if (Database == null) throw new Runtime.Exception("eNoDatabase");
			Database.Register(entity);
			entities.Add(entity);
			return entity.ObjectId;
		}
		public IEnumerator<ObjectId> GetEnumerator() => entities.Select(e => e.ObjectId).ToList().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
	{
		private readonly List<SymbolTableRecord> records = new List<SymbolTableRecord>();
		public bool Has(string name) => records.Any(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
		public ObjectId this[string name] =>
			(records.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new Runtime.Exception("eKeyNotFound")).ObjectId;
		public ObjectId Add(SymbolTableRecord record)
		{
			if (Has(record.Name)) throw new Runtime.Exception("eDuplicateRecordName");
			Database.Register(record);
			record.Owner = this;
			records.Add(record);
			return record.ObjectId;
		}
		public IEnumerator<ObjectId> GetEnumerator() => records.Select(r => r.ObjectId).ToList().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class LayerTable : SymbolTable { }
	public class BlockTable : SymbolTable { }
	public class TextStyleTable : SymbolTable { }

	public class XrefGraphNode
	{
		internal XrefGraphNode(string name, ObjectId id) { Name = name; BlockTableRecordId = id; }
		public string Name { get; }
		public ObjectId BlockTableRecordId { get; }
	}

	/// <summary>Node 0 is the host drawing; the others are its xref blocks.</summary>
	public class XrefGraph
	{
		private readonly List<XrefGraphNode> nodes;
		internal XrefGraph(List<XrefGraphNode> nodes) { this.nodes = nodes; }
		public int NumNodes => nodes.Count;
		public XrefGraphNode GetXrefNode(int index) => nodes[index];
	}

	public class DatabaseIOEventArgs : EventArgs
	{
		public DatabaseIOEventArgs(string fileName) { FileName = fileName; }
		public string FileName { get; }
	}
	public delegate void DatabaseIOEventHandler(object sender, DatabaseIOEventArgs e);

	public class Database : IDisposable
	{
		private long nextHandle = 1;
		/// <summary>
		/// Both flags are ignored, so layer 0, model space and Standard are always made and no
		/// paper-space block is. In AutoCAD, buildDefaultDrawing false gives an empty database, and
		/// the default drawing also holds paper space.
		/// </summary>
		public Database(bool buildDefaultDrawing, bool noDocument)
		{
			TransactionManager = new TransactionManager(this);
			Layers = Register(new LayerTable());
			Blocks = Register(new BlockTable());
			Styles = Register(new TextStyleTable());
			Clayer = Layers.Add(new LayerTableRecord { Name = "0" });
			Blocks.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
			Styles.Add(new TextStyleTableRecord { Name = "Standard" });
		}
		internal LayerTable Layers { get; }
		internal BlockTable Blocks { get; }
		internal TextStyleTable Styles { get; }
		public ObjectId LayerTableId => Layers.ObjectId;
		public ObjectId BlockTableId => Blocks.ObjectId;
		public ObjectId TextStyleTableId => Styles.ObjectId;
		public ObjectId Clayer { get; set; }
		public string Filename { get; set; } = "";
		public TransactionManager TransactionManager { get; }
		public event DatabaseIOEventHandler SaveComplete;

		internal T Register<T>(T obj) where T : DBObject
		{
			obj.Database = this;
			obj.Handle = nextHandle++;
			return obj;
		}

		/// <summary>Saves under a new name: the stand-in keeps no file, it renames the drawing and says so.</summary>
		public void SaveAs(string fileName)
		{
			Filename = fileName;
			SaveComplete?.Invoke(this, new DatabaseIOEventArgs(fileName));
		}

		/// <summary>Xref blocks are resolved or not as they were made; resolving changes nothing here.</summary>
		public void ResolveXrefs(bool useThreadEngine, bool doNewOnly) { }

		public XrefGraph GetHostDwgXrefGraph(bool includeGhosts)
		{
			var nodes = new List<XrefGraphNode> { new XrefGraphNode(Filename, ObjectId.Null) };
			foreach (ObjectId id in Blocks)
			{
				var btr = (BlockTableRecord)id.GetObject(OpenMode.ForRead);
				if (btr.IsFromExternalReference) nodes.Add(new XrefGraphNode(btr.Name, id));
			}
			return new XrefGraph(nodes);
		}

		/// <summary>Finds an object of this drawing by its handle.</summary>
		public ObjectId GetObjectId(long handle)
		{
			// Only entities inside block records are searched, so a table or a record is never
			// found by its handle, unlike AutoCAD, whose lookup finds any object of the drawing.
			foreach (ObjectId id in Blocks)
				foreach (ObjectId e in (BlockTableRecord)id.GetObject(OpenMode.ForRead))
					if (e.Handle == handle) return e;
			return ObjectId.Null;
		}

		public void Dispose() { }
	}

	public class TransactionManager
	{
		private readonly Database database;
		internal TransactionManager(Database database) { this.database = database; }
		public Transaction StartTransaction() => new Transaction(database);
	}

	public class Transaction : IDisposable
	{
		private readonly Database database;
		internal Transaction(Database database) { this.database = database; }
		public DBObject GetObject(ObjectId id, OpenMode mode) => id.GetObject(mode);
		/// <summary>
		/// This does nothing, because AppendEntity and SymbolTable.Add have already registered the
		/// object in the drawing.
		/// </summary>
		public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
		public void Commit() { }
		public void Abort() { }
		public void Dispose() { }
	}
}
