/*
 * Integration tests that build 3D rows with raw SQL (objects, meshes, coarse meshes, graphics rows
 * placing them, and lands with points and a triangle), then check the library's 3D reads, spatial
 * selection, counting, export, transformed extents and copying. All rows go into the shared
 * library, so each object gets a unique name and the shape test places its shapes at a random
 * offset. Inserts return the new key through a RETURNING clause, which the Insert helper converts
 * to int.
 */
using System;
using System.IO;
using System.Linq;
using CADLibKernel;
using FLib;
using Ionic.Zip;
using LightweightDataAccess;
using ModelStudio.Graphics3D;
using Xunit;

namespace Tests
{
	/// <summary>
	/// 3D data and lands on the test library: shapes placing meshes, read, selected, counted,
	/// exported and copied; land surfaces. Each test works far from the others' coordinates.
	/// </summary>
	public class Model3DTests
	{
		static TestLibrary Library => TestLibrary.Shared;
		static readonly Random random = new Random();

		internal static int Insert(string sql, params object[] args) =>
			Convert.ToInt32(sql.Scalar2(Library.CurrentDbContext.Command, args.SelectMany((a, i) => new[] { "@p" + i, a }).ToArray()));

		/// <summary>
		/// A null parent goes in as DBNull; all objects made here share one category.
		/// </summary>
		internal static int NewObject(string name, int? parent = null) =>
			Insert("insert into Objects (Name, idParentObject, idObjectCategory) values (?, ?, ?) returning idObject", name + Guid.NewGuid().ToString("N"), (object)parent ?? DBNull.Value, category.Value);
		/// <summary>
		/// Lazy, so the category is created once, on first use.
		/// </summary>
		static readonly Lazy<int> category = new Lazy<int>(() => Library.CreateCategory("t27_" + Guid.NewGuid().ToString("N"), "t27"));

		/// <summary>
		/// The box runs from (x, y, z) to (x+dx, y+dy, z+dz) and the position is its lower corner;
		/// rotated sets the X axis to (0, 1) instead of (1, 0). Color is always 7.
		/// </summary>
		static int Shape(int idObject, int idMesh, double x, double y, double z, double dx, double dy, double dz, bool rotated = false) =>
			Insert("insert into Graphics (idObject, idMesh, ExtMin_X, ExtMin_Y, ExtMin_Z, ExtMax_X, ExtMax_Y, ExtMax_Z, XAxis_X, XAxis_Y, Position_X, Position_Y, Position_Z, Color)"
				+ " values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, 7) returning idGraphics",
				idObject, idMesh, x, y, z, x + dx, y + dy, z + dz, rotated ? 0.0 : 1.0, rotated ? 1.0 : 0.0, x, y, z);

		[Fact]
		public void MeshesAreStoredReadSelectedByVolumeCountedAndExported()
		{
			// Multiples of 10000, up to about 10^7, keep these shapes away from other shapes in
			// the same database.
			double o = random.Next(1, 1000) * 10000.0;
			// 1200 bytes; the byte cast wraps i*7 once it passes 255.
			var data = Enumerable.Range(0, 1200).Select(i => (byte)(i * 7)).ToArray();
			int obj = NewObject("shapes"), other = NewObject("copy");
			// The bytes go in as hex and PostgreSQL's decode turns them back into binary; Base_X 5
			// and the maxima 1, 2, 3 are read back below.
			int mesh = Insert("insert into Mesh (Mesh, Base_X, Max_X, Max_Y, Max_Z) values (decode(?, 'hex'), 5, 1, 2, 3) returning idMesh", BitConverter.ToString(data).Replace("-", ""));
			// Level 1 holds the two bytes 10 and 11.
			Insert("insert into LoDetailMesh (idMesh, nLevel, Data) values (?, 1, decode('0a0b', 'hex')) returning nLevel", mesh);
			// The far shape starts 500 along X, is ten times larger and is rotated.
			int near = Shape(obj, mesh, o, o, o, 1, 2, 3), far = Shape(obj, mesh, o + 500, o, o, 10, 20, 30, rotated: true);

			var shapes = Library.GetObject3DShapesInfo(obj).OrderBy(s => s.nGraphicsId).ToList();
			Assert.Equal(new[] { near, far }, shapes.Select(s => s.nGraphicsId));
			Assert.Equal(new CSVectorD3(o + 1, o + 2, o + 3), shapes[0].extents.MaxPoint);
			Assert.Equal(7, shapes[0].Color);
			// These read on the connection opened last (DbConnectionInfo.Current): here the native one.
			Library.WithNativeConnection(_ =>
			{
				Assert.Equal(new[] { near, far }, Library.GetObject3DShapesInfo(new[] { obj }).Select(s => s.nGraphicsId).OrderBy(i => i));
				Assert.Equal(far, Library.GetGraphicsByIds(new[] { far }).Single().nGraphicsId);
			});
			// Only the unrotated shape appears here.
			var identity = Library.GetObjectIDENTY3DShapesInfo().Select(s => s.nGraphicsId).ToList();
			Assert.Contains(near, identity);
			Assert.DoesNotContain(far, identity);

			// A volume around the near shape only, touching counts; level 1 reads the coarse mesh.
			var box = new[] { o - 1, o - 1, o - 1, o + 1, o, o };
			// The box reaches y = o and z = o, exactly the near shape's lower faces, so touching
			// counts; the far shape starts at x = o + 500.
			Assert.Equal(new[] { near }, Library.SelectShapesEx(0, "", 0, box[0], box[1], box[2], box[3], box[4], box[5], 0, 0, 0).Select(s => s.idGraphics));
			Assert.Equal(new[] { near }, Library.SelectShapesEx(0, "", 1, box[0], box[1], box[2], box[3], box[4], box[5], 5, 0, 0).Select(s => s.idGraphics));
			Assert.Equal(new[] { near }, Library.GetObject3DShapesInfo("", 0, box[0], box[1], box[2], box[3], box[4], box[5], out _).Select(s => s.nGraphicsId));
			Assert.Equal(data, Library.SelectMeshesEx(0, 0, new[] { mesh }.ToList()).Single().MeshData);
			Assert.Equal(new byte[] { 10, 11 }, Library.SelectMeshesEx(0, 1, new[] { mesh }.ToList()).Single().MeshData);
			// Widened to x = o + 1000, both shapes count, yet the size is 1200, the bytes of one
			// mesh, though two shapes place it.
			Library.Count3DShapesSize(0, "", 0, o - 1, o - 1, o - 1, o + 1000, o, o, out int count, out int size);
			Assert.Equal(new[] { 2, 1200 }, new[] { count, size });
			Assert.True(Library.GetModelHasLowDetailMesh(1));

			Assert.True(Library.GetObjectExtents(new CLibObjectInfo("", obj, 0, 0, 0, 0, DateTime.Now), out var min, out var max));
			// The union of both boxes: the minimum is the near shape's corner, the maximum the far
			// one's o+510, o+20, o+30.
			Assert.Equal(new[] { o, o, o, o + 510, o + 20, o + 30 }, new[] { min.x, min.y, min.z, max.x, max.y, max.z });
			Library.GetModelExtents("", out double minX, out _, out _, out double maxX, out _, out _);
			// Shapes from other tests are in the model too, so only containment is checked.
			Assert.True(minX <= o && maxX >= o + 510);
			var bySize = Library.GetOrderedBySizeGraphicsIds("").Where(id => id == near || id == far);
			// Larger first: the far shape's box is 10 × 20 × 30.
			Assert.Equal(new[] { far, near }, bySize);
			Assert.True(Library.GetGraphicsCount("") >= 2);
			int last = 0;
			// One row per page; last carries the paging position.
			Assert.Single(Library.GetObject3DShapesInfoByPage("", 1, 0, 0, ref last));

			Assert.Equal(data, Library.Download3DMesh(mesh, 0, out var basePoint));
			Assert.Equal(5, basePoint.x);
			using (var zip = ZipFile.Read(new MemoryStream(Library.Download3DMeshCompressed(mesh, 1, out _))))
				Assert.Equal("g3d", zip.Entries.Single().FileName);
			var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "t27_" + Guid.NewGuid().ToString("N")));
			try
			{
				// The callbacks accept every prompt and create each output file; the zip holds one
				// entry named after the mesh id.
				var exported = Library.ExportShapes(box, 0, None<string>.Value, Path.Combine(dir.FullName, "out"), (p, d) => true, p => File.Create(p), _ => { });
				using (var zip = ZipFile.Read(exported))
					Assert.Equal(new[] { mesh.ToString() }, zip.Entries.Select(e => e.FileName));
				var single = new FileInfo(Path.Combine(dir.FullName, "one.zip"));
				Assert.True(Library.ExportShape(mesh, 0, single));
				using (var zip = ZipFile.Read(single.FullName))
					Assert.Equal("mesh", zip.Entries.Single().FileName);
			}
			finally { dir.Delete(true); }

			// The mesh's own box (0..1, 0..2, 0..3) turned a quarter about Z and moved to (10, 0, 0).
			var ext = Library.GetTransformedExtents(mesh, CSMatrixD.CreateCoordSystem(new CSVectorD3(10, 0, 0), CSVectorD3.AxisY, -CSVectorD3.AxisX, CSVectorD3.AxisZ));
			// Local X goes to world Y and local Y to world −X: x 0..1 becomes y 0..1, y 0..2
			// becomes x 10−2..10, that is 8..10, and z stays 0..3.
			Assert.Equal(new[] { 8.0, 0, 0, 10, 1, 3 }, new[] { ext.MinPoint.x, ext.MinPoint.y, ext.MinPoint.z, ext.MaxPoint.x, ext.MaxPoint.y, ext.MaxPoint.z });

			// Both shapes are copied, and each minimum z rises from o to o + 100.
			Assert.Equal(2, Library.CopyObject3DShape(obj, other, new CSVectorD3(0, 0, 100)));
			Assert.Equal(new[] { o + 100, o + 100 }, Library.GetObject3DShapesInfo(other).Select(s => s.extents.MinPoint.z));
		}

		[Fact]
		public void ModelExtentsOfAFolderWithoutShapesAreZero()
		{
			var folder = "t27 empty " + Guid.NewGuid().ToString("N");
			Assert.NotNull(Library.CreateCatalog(null, folder, new[] { new CLibFilterItem(-1, "like", folder + "%") }.ToList(), EResultSetType.rsMain));
			// The "F:" prefix names the catalog folder; with no shapes, every extent is 0.
			Library.GetModelExtents("F:" + folder, out double minX, out _, out _, out _, out _, out double maxZ);
			Assert.Equal(new[] { 0.0, 0.0 }, new[] { minX, maxZ });
		}

		[Fact]
		public void LandsAreReadByIdUidAndOwnerMeasuredAndApplied()
		{
			int parent = NewObject("site"), owner = NewObject("land", parent);
			int land = Insert("insert into Land (idObject, Name, Color) values (?, 'L', 3) returning idLand", owner);
			// One y of 5.125 shows the rounding in the surface text below.
			Insert("insert into LandPoints (idLand, idLandPoint, X, Y, Z) values (?, 1, 0, 0, 1), (?, 2, 10, 0, 2), (?, 3, 0, 5.125, 3)", land, land, land);
			Insert("insert into LandSurface values (?, 1, 2, 3)", land);

			var byId = Library.GetLandById(land);
			Assert.Equal(new object[] { owner, "L", 3 }, new object[] { byId.OwnerObjectId, byId.Name, byId.Color });
			Assert.Equal(land, Library.GetLandByUid(byId.Uid).Id);
			Assert.Equal(1.0, Library.GetLandByObject(owner).XAxis_X);
			Assert.Equal(land, Library.GetLandsByObject(owner).Single().Id);
			Assert.Equal(land, Library.GetLandsByParentObject(parent).Single().Id);
			Assert.Contains(Library.GetLands(), l => l.Id == land);
			var ext = Library.GetLandExetnts(land);
			// Minimum and maximum over the three points.
			Assert.Equal(new[] { 0.0, 0, 1, 10, 5.125, 3 }, new[] { ext.MinPoint.x, ext.MinPoint.y, ext.MinPoint.z, ext.MaxPoint.x, ext.MaxPoint.y, ext.MaxPoint.z });
			// The triangle's points in order, two decimals each, so 5.125 prints as 5.13.
			Assert.Equal("[0.00,0.00,1.00,10.00,0.00,2.00,0.00,5.13,3.00]", Library.GetLandSurface(land));
			Assert.Null(Library.GetLandExetnts(-1));

			byId.Name = "L2";
			byId.Color = 9;
			// The changed name and color are written back.
			Assert.True(Library.ApplyLand(byId));
			Assert.Equal(9, Library.GetLandById(land).Color);
			Assert.True(Library.IsLandsInDb());
		}

		[Fact]
		public void TheLandProbeLeavesAnOpenTransactionUsable()
		{
			// A separate connection keeps the table rename inside its own transaction.
			var other = new TestLibrary();
			Assert.True(other.Connect(TestLibrary.Parameters(TestLibrary.SharedName)), string.Join("; ", other.Errors));
			try
			{
				other.BeginTransaction();
				// Inside the transaction the Land table is gone, so the probe finds no lands.
				Assert.True(other.ExecuteNonResultQuery("ALTER TABLE Land RENAME TO land_t27"));
				Assert.False(other.IsLandsInDb());
				// PostgreSQL refuses further statements in a transaction after an error, so this
				// call succeeding shows the probe left the transaction usable.
				other.SP().spSetDbInfo(key: "t27.probe", value: "1");
				// Rolling back restores the table name, which the shared connection then sees.
				other.RollbackTransaction();
				Assert.True(Library.IsLandsInDb());
			}
			finally { other.Disconnect(); }
		}
	}
}
