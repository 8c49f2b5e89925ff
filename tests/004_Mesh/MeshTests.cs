/*
 * Checks that CSMesh keeps its faces, materials and curves through saving and loading. It also
 * checks that CompareTo and the hash code tell meshes apart only beyond a small tolerance, and
 * that extents, transforms, normalization, vertex reduction and box intersection give the numbers
 * the bumpy grid predicts. Every test starts from a new mesh built by Grid. Loaded copies come
 * from Load, so the mesh under test is always compared with a second, separately built instance.
 * The Twin alias names a parallel set of types that must read, write and intersect exactly like
 * the main ones.
 */
using System;
using System.Linq;
using System.Text;
using ModelStudio.Graphics3D;
using Xunit;
using Twin = ModelStudio.Graphics3D.SqlProcsMeshRepeating;

namespace Tests
{
	public class MeshTests
	{
		// Bumpy n x n grid over [0, n-1]^2 in two materials, plus one curve of each kind.
		static CSMesh Grid(int n = 10, bool curves = true)
		{
			var mesh = new CSMesh();
			// z = sin(i)·cos(j) keeps every height within [-1, 1] while x and y run over 0..n-1,
			// which gives the extents tests exact x/y bounds and a lowest z near -0.95.
			Func<int, int, CSVector3> p = (i, j) => new CSVector3(i, j, (float)(Math.Sin(i) * Math.Cos(j)));
			for (int i = 0; i < n - 1; i++)
			{
				// The material changes per strip of i: with n = 10, strips 0..4 get the first,
				// opaque material and strips 5..8 the one with alpha 128, so both material indices
				// occur.
				mesh.SetCurrentMaterial(i < n / 2 ? new CSMaterial(200, 10, 10) : new CSMaterial(10, 200, 10, 128));
				for (int j = 0; j < n - 1; j++)
				{
					// Two triangles per cell share the diagonal (i,j)-(i+1,j+1); for n = 10 that
					// is 2 × 9 × 9 = 162 faces over 100 distinct points.
					mesh.AddTriangleFace(p(i, j), p(i + 1, j), p(i + 1, j + 1));
					mesh.AddTriangleFace(p(i, j), p(i + 1, j + 1), p(i, j + 1));
				}
			}
			if (curves)
			{
				mesh.AddCurve(new CSPolyline(new[] { new CSVector3(0, 0, 5), new CSVector3(1, 2, 5), new CSVector3(3, 1, 6) }));
				mesh.AddCurve(new CSCircle { ptCenter = new CSVector3(2, 2, 4), vtNormal = CSVector3.AxisZ, fRadius = 1.5f });
				// The trailing true puts the arc in CurvesIsolines instead of CurvesGraphics,
				// which is why the round-trip test finds two graphics curves and one isoline
				// curve.
				mesh.AddCurve(new CSCircleArc { ptCenter = new CSVector3(4, 4, 3), vtUAxis = new CSVector3(2, 0, 0), vtVAxis = new CSVector3(0, 1, 0), fArcAngle = 1.5f }, true);
			}
			return mesh;
		}

		/// <summary>
		/// Every loaded copy is a newly constructed mesh, so comparisons are always between two
		/// separate instances.
		/// </summary>
		static CSMesh Load(byte[] data) { var m = new CSMesh(); m.LoadFromBuffer(data); return m; }

		/// <summary>
		/// Passes only if each coordinate is strictly within eps of the expected one; the failure
		/// message prints both triples.
		/// </summary>
		static void Near(double x, double y, double z, CSVectorD3 v, double eps = 1e-4)
		{
			Assert.True(Math.Abs(v.x - x) < eps && Math.Abs(v.y - y) < eps && Math.Abs(v.z - z) < eps, $"({x},{y},{z}) != {v.x},{v.y},{v.z}");
		}

		/// <summary>
		/// The flag selects the saved format and, with it, the version text written in the header
		/// and the VersionLoad read back.
		/// </summary>
		[Theory]
		[InlineData(false, "2.100", 2.1f)]
		[InlineData(true, "2.000", 2.0f)]
		public void SaveLoad_RoundTripsFacesMaterialsAndCurves(bool raw, string version, float fVersion)
		{
			var mesh = Grid();
			byte[] data = mesh.Save(raw);
			// The header is UTF-16 text: the 27 characters of "ModelStudio 3D Mesh v.2.100" take
			// exactly 54 bytes.
			Assert.Equal("ModelStudio 3D Mesh v." + version, Encoding.Unicode.GetString(data, 0, 54));
			var back = Load(data);
			Assert.Equal(fVersion, back.VersionLoad, 3);
			// Equality is checked both through CompareTo and through the hash code of the loaded
			// mesh.
			Assert.Equal(0, mesh.CompareTo(back));
			Assert.Equal(mesh.GetHashCode(), back.GetHashCode());
			Assert.Equal(162, back.Faces);
			Assert.Equal(2, back.Materials.Count);
			Assert.Equal(new ushort[] { 0, 1 }, back.MaterialIndex.Distinct().OrderBy(m => m));
			Assert.Equal(128, (int)Math.Round(back.Materials[1].fAlpha * 255));
			var g = back.CurvesGraphics.Curves.ToList();
			Assert.Equal(2, g.Count);
			var poly = g.OfType<CSPolyline>().Single();
			Assert.Equal(3, poly.Points.Count);
			Assert.Equal(new CSVector3(3, 1, 6), poly.Points[2]);
			Assert.Equal(1.5f, g.OfType<CSCircle>().Single().fRadius);
			var arc = (CSCircleArc)back.CurvesIsolines.Curves.Single();
			Assert.Equal(new CSVector3(2, 0, 0), arc.vtUAxis);
			Assert.Equal(1.5f, arc.fArcAngle);
			// For the same mesh, the raw form is expected to be longer than the default form.
			if (raw)
				Assert.True(data.Length > mesh.Save().Length);
		}

		[Fact]
		public void CompareTo_FindsChangedVertexButToleratesSmallShift()
		{
			Assert.NotEqual(new CSMaterial(10, 200, 10).GetHashCode(), new CSMaterial(10, 10, 200).GetHashCode());
			var mesh = Grid();
			var moved = Grid();
			// A shift of 0.01 along x stays within CompareTo's tolerance; adding 0.5 more must be
			// reported as a difference.
			moved.TransformBy(CSMatrixD.CreateTranslation(new CSVectorD3(0.01, 0, 0)));
			Assert.Equal(0, mesh.CompareTo(moved));
			moved.TransformBy(CSMatrixD.CreateTranslation(new CSVectorD3(0.5, 0, 0)));
			Assert.NotEqual(0, mesh.CompareTo(moved));
		}

		[Fact]
		public void CalculateExtents_AndTransformBy()
		{
			var mesh = Grid(curves: false);
			var ext = mesh.CalculateExtents();
			// With i and j in 0..9, the lowest z is about -0.95, hence the looser 0.05 tolerance;
			// x and y span exactly 0..9.
			Near(0, 0, -0.95, ext.MinPoint, 0.05);
			Assert.Equal(9, ext.MaxPoint.x, 4);
			Assert.Equal(9, ext.MaxPoint.y, 4);

			// A quarter turn in the direction this code uses maps (x, y) to (y, -x), so the 0..9
			// square ends up at x 0..9, y -9..0.
			var rot = new CSMatrixD().SetToRotationAroundZ(Math.PI / 2);
			// Extents taken through a matrix must equal those of the mesh really transformed by
			// it; the mesh itself is transformed only on the next line.
			var predicted = mesh.CalculateExtents(rot);
			mesh.TransformBy(rot);
			var after = mesh.CalculateExtents();
			Near(0, -9, ext.MinPoint.z, after.MinPoint);   // the code turns by -angle
			Near(9, 0, ext.MaxPoint.z, after.MaxPoint);
			Near(after.MinPoint.x, after.MinPoint.y, after.MinPoint.z, predicted.MinPoint);
			Near(after.MaxPoint.x, after.MaxPoint.y, after.MaxPoint.z, predicted.MaxPoint);

			mesh.TransformBy(CSMatrixD.CreateTranslation(new CSVectorD3(10, 20, 30)));
			// After the shift by (10, 20, 30), the minimum y is -9 + 20 = 11 and the minimum x is
			// 0 + 10.
			Near(10, 11, ext.MinPoint.z + 30, mesh.CalculateExtents().MinPoint);
			// An empty mesh has no extents and returns null.
			Assert.Null(new CSMesh().CalculateExtents());
		}

		[Fact]
		public void NormalizeGraphics_MovesToOriginAndItsInverseMovesBack()
		{
			var mesh = Grid();
			mesh.TransformBy(CSMatrixD.CreateTranslation(new CSVectorD3(100, 200, 300)));
			// Snapshot of the placed mesh, taken through save and load, used below to check that
			// the inverse matrix restores it.
			var placed = Load(mesh.Save());
			var min = mesh.CalculateExtents().MinPoint;

			CSVector3 size;
			// Normalization moves the minimum corner to the origin and returns the matrix it
			// applied, a translation by minus that corner: (-100, -200, -min.z) here.
			var mt = mesh.NormalizeGraphics(out size);
			Near(0, 0, 0, mesh.CalculateExtents().MinPoint);
			Near(-100, -200, -min.z, mt.GetTranslation());
			// size holds the span of the extents, 9 along x for the 10-point grid.
			Assert.Equal(9, size.x, 3);

			mesh.TransformBy(mt.Inverse());
			Assert.Equal(0, placed.CompareTo(mesh));
			// For an empty mesh the shared identity instance itself comes back, not a copy.
			Assert.Same(CSMatrixD.Identity, new CSMesh().NormalizeGraphics());
		}

		[Fact]
		public void ReduceToNumVertices_KeepsAskedCount()
		{
			var mesh = Grid(curves: false);
			Assert.Equal(100, mesh.Vertices.Count);
			// From 100 vertices to exactly 30: every face index must fall below 30, and one
			// material index must remain per remaining face.
			Assert.True(mesh.ReduceToNumVertices(30));
			Assert.Equal(30, mesh.Vertices.Count);
			Assert.Equal(mesh.Faces, mesh.MaterialIndex.Count);
			Assert.True(mesh.Index.All(i => i < 30));
			Assert.Equal(0, Load(mesh.Save()).CompareTo(mesh));

			// The test expects false both for 17 and for asking again for the current count of 30.
			Assert.False(mesh.ReduceToNumVertices(17));
			Assert.False(mesh.ReduceToNumVertices(30));
		}

		[Fact]
		public void IntersectBox_HitsAndMisses()
		{
			var mesh = Grid();
			Func<double, double, double, CSBox> box = (x, y, z) => new CSBox(new CSExtents(new CSVectorD3(x, y, z), new CSVectorD3(x + 0.5, y + 0.5, z + 0.5)));
			// Each box is a 0.5 cube from the given corner; near x, y ≈ 4.2..4.7 the surface
			// passes through the z range -0.2..0.3, while 1.5..2 lies above every grid point.
			Assert.True(mesh.IntersectBox(box(4.2, 4.2, -0.2)));
			Assert.False(mesh.IntersectBox(box(4.2, 4.2, 1.5)));
			Assert.False(mesh.IntersectBox(box(20, 20, 0)));
			Assert.True(mesh.IntersectBox(box(0.8, 1.8, 4.8)));   // polyline vertex
			Assert.False(mesh.IntersectBox(box(1.8, 1.8, 3.8)));  // inside the circle, off its rim
		}

		[Fact]
		public void IntersectBox_FindsASegmentCrossingTheBoxAndAScaledCircle()
		{
			var ext = new CSExtents(new CSVectorD3(0, 0, 0), new CSVectorD3(0.5, 0.5, 0.5));
			// Neither end of the segment lies in the box; only its middle crosses it, at y = z =
			// 0.25.
			var seg = new[] { new CSVector3(-5, 0.25f, 0.25f), new CSVector3(5, 0.25f, 0.25f) };
			Assert.True(new CSPolyline(seg).IntersectBox(new CSBox(ext)));
			// The same intersection is repeated on the Twin types with the same expected result.
			Assert.True(new Twin.CSPolyline(seg).IntersectBox(new Twin.CSBox(new Twin.CSExtents(ext.MinPoint, ext.MaxPoint))));

			var circle = new CSCircle { vtNormal = CSVector3.AxisZ, fRadius = 1 };
			// Scaling by 2 must reach the radius, so the unit circle's extents then reach x = 2 in
			// both type sets.
			circle.TransformBy(CSMatrixD.CreateScaling(2));
			var extCircle = new CSExtents();
			circle.CalculateExtents(extCircle, null);
			Assert.Equal(2, extCircle.MaxPoint.x, 3);
			var twin = new Twin.CSCircle { vtNormal = CSVector3.AxisZ, fRadius = 1 };
			twin.TransformBy(Twin.CSMatrixD.CreateScaling(2));
			var extTwin = new Twin.CSExtents();
			twin.CalculateExtents(extTwin, null);
			Assert.Equal(2, extTwin.MaxPoint.x, 3);
		}

		[Fact]
		public void SqlProcsTwin_ReadsAndWritesTheSameFormat()
		{
			var mesh = Grid();
			// Twin reads both formats that CSMesh writes, and what it writes back loads in CSMesh
			// as the same mesh; the hash codes of all three must match.
			foreach (bool raw in new[] { false, true })
			{
				var twin = new Twin.CSMesh();
				twin.LoadFromBuffer(mesh.Save(raw));
				Assert.Equal(mesh.Faces, twin.Faces);
				var back = Load(twin.Save(raw));
				Assert.Equal(0, mesh.CompareTo(back));
				Assert.Equal(mesh.GetHashCode(), back.GetHashCode());
				Assert.Equal(mesh.GetHashCode(), twin.GetHashCode());
			}
		}
	}
}
