/*
 * Holds an indexed triangle mesh (a vertex list, an index list with three entries per face, one
 * material index per face and a material list) together with two curve collections, and reads and
 * writes it in a versioned binary format. Vertices pass through a sorted list searched with a
 * tolerance, so AddTriangleFace and every loader reuse coincident vertices. Each new face takes
 * the current material chosen by SetCurrentMaterial, so that call must come before the faces it
 * should tag. LoadFromStream reads a Unicode intro and a float version, then hands off to the
 * reader for that version. Versions 1.6 and 2.1 are deflate streams wrapping the 1.5 and 2.0
 * layouts. Saving always builds the 2.0 layout and deflates it by default.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Globalization;
using NLib;




namespace ModelStudio.Graphics3D
{
	// сетка, 3д
	//----------------------------------------------------------------------------
	public class CSMesh : IComparable, IComparable<CSMesh>
	{
		/// <summary>
		/// Byte length of the Unicode intro text: "ModelStudio 3D Mesh v.2.100" is 27 characters at
		/// 2 bytes each, giving 54, and the 2.000 intro has the same length. Loading reads exactly
		/// this many bytes, and compression skips this many plus the version float.
		/// </summary>
		private const long meshIntroLength = 54L;

		// сетка, вершины
	//----------------------------------------------------------------------------
		public CSVertexCompressed this[int i]
		{
			get
			{
				// i counts positions in the index list, not vertices, so this[3 * f + k] is corner
				// k of face f, looked up through m_index.
				return m_vertices[m_index[i]];
			}
		}
		/// <summary>
		/// Holds the version read by the last load, or LAST_VERSION after Clear.
		/// </summary>
		public float VersionLoad { get { return m_fVersionLoad; } }
		/// <summary>
		/// Vertices and Index hand out the live lists. Adding to them directly bypasses the
		/// duplicate search that AddVertex keeps in m_uniqueVertices.
		/// </summary>
		public List<CSVertexCompressed> Vertices { get { return m_vertices; } }
		/// <summary>
		/// Integer division, so a trailing one or two index entries do not count as a face.
		/// </summary>
		public int Faces  { get { return m_index.Count / 3;} }
		public List<int> Index { get { return m_index; } }

		//----------------------------------------------------------------------------
		public void SetCurrentMaterial(CSMaterial material)
		{
			// Materials are matched by CompareTo rather than by reference. An unmatched material
			// is appended as a new CSMaterial built from the argument, and its position becomes
			// the current material. Example: with two stored materials and no match, the new one
			// gets index 2.
			int idx = m_materials.FindIndex(m => m.CompareTo(material) == 0);
			if (idx == -1)
			{
				m_materials.Add(new CSMaterial(material));
				m_nCurrentMaterial = (ushort)(m_materials.Count - 1);
			}
			else
			{
				m_nCurrentMaterial = (ushort)idx;
			}
		}

		public ushort GetCurrentMaterial()
		{
			return m_nCurrentMaterial;
		}

			//----------------------------------------------------------------------------
		public void AddCurve(CSCurve curve, bool bIsoline = false)
		{
				// The caller's curve is cloned and only the clone is stamped with the current
				// material index. That index refers into m_materials, the same list faces use.
				CSCurve curve1 = curve.Clone();
				curve1.MaterialIndex = m_nCurrentMaterial;
				if (bIsoline)
					m_curvesIsolines.AddCurve(curve1);
				else
				{
					m_curvesGraphics.AddCurve(curve1);
			}
		}


		//----------------------------------------------------------------------------
		public List<CSMaterial> Materials			{ get { return m_materials; } }
		/// <summary>
		/// One entry per face, parallel to the triples in Index; entry f is the material index of
		/// face f.
		/// </summary>
		public List<ushort> MaterialIndex	{ get { return m_indexMaterial; } }
		//----------------------------------------------------------------------------
		public CSCurves CurvesGraphics	{ get { return m_curvesGraphics; } }
		public CSCurves CurvesIsolines	{ get { return m_curvesIsolines; } }
		//----------------------------------------------------------------------------
		public string Name
		{
			get
			{
				// The name is kept as raw UTF-16 bytes because saving writes exactly these bytes
				// behind a length prefix and loading reads them back unchanged.
				if (m_meshName != null)
					return Encoding.Unicode.GetString(m_meshName);
				return "";
			}
			set { m_meshName = Encoding.Unicode.GetBytes(value); }
		}

		/// <summary>
		/// The 54-byte intro decoded as UTF-16 during the last load; Clear sets it to an empty
		/// string.
		/// </summary>
		public string IntroString { get { return m_strLoadIntro; } }

		//----------------------------------------------------------------------------
		public CSMatrixD NormalizeGraphics(out CSVector3 vtSize)
		{
			// Moves the mesh so the minimum corner of its extents lands on the origin, and returns
			// the translation used so the caller can apply it elsewhere. Example: a minimum of (5,
			// -2, 1) gives the translation (-5, 2, -1). When CalculateExtents returns null (an
			// empty mesh, nothing collected or a size beyond 1e7), nothing moves, vtSize is the
			// null vector and identity is returned.
			CSExtents extents = CalculateExtents();
			if (extents == null)
			{
				vtSize = CSVector3.NullVector;
				return CSMatrixD.Identity;
			}

			vtSize = extents.Size.To32BitVector();
			CSMatrixD mtT = CSMatrixD.CreateTranslation(CSVectorD3.Origin - extents.MinPoint);
			TransformBy(mtT);
			return mtT;
		}

		/// <summary>
		/// Same as the overload above without reporting the size.
		/// </summary>
		public CSMatrixD NormalizeGraphics()
		{
			CSExtents extents = CalculateExtents();
			if (extents == null)
			{
				return CSMatrixD.Identity;
			}

			CSMatrixD mtT = CSMatrixD.CreateTranslation(CSVectorD3.Origin - extents.MinPoint);
			TransformBy(mtT);
			return mtT;
		}

		//----------------------------------------------------------------------------
		public void TransformBy(CSMatrixD mtTransform)
		{
			// Vertices and both curve sets are always moved together, so extents and box tests
			// that combine them stay consistent.
			if (mtTransform.IsIdentity)
				return;
			// A pure translation takes the cheaper path: the shift is converted to a 32-bit vector
			// once and added to each vertex. A shift of zero length is skipped.
			if (mtTransform.IsTranslationOnly)
			{
				CSVector3 vtShift = mtTransform.GetTranslation().To32BitVector();
				if (vtShift.IsZeroLength())
					return;

				for (int i = 0; i < m_vertices.Count; i++)
				{
					m_vertices[i] = m_vertices[i].TranslateBy(vtShift);
				}

				m_curvesGraphics.TranslateBy(vtShift);
				m_curvesIsolines.TranslateBy(vtShift);
			}
			else
			{
				for (int i = 0; i < m_vertices.Count; i++)
				{
					m_vertices[i] = m_vertices[i].TransformBy(mtTransform);
				}

				m_curvesGraphics.TransformBy(mtTransform);
				m_curvesIsolines.TransformBy(mtTransform);
			}
        }

		//----------------------------------------------------------------------------
		//----------------------------------------------------------------------------
		public bool ReduceToNumVertices(int nVerticesDest)
		{
			// Returns false and leaves the mesh unchanged when there are no vertices or no index,
			// or when the target is not below the current vertex count or is below 18.
			if (m_vertices == null || m_vertices.Count == 0)
				return false;
			if (m_index == null || m_index.Count == 0)
				return false;
			if (nVerticesDest >= m_vertices.Count || nVerticesDest < 18)
				return false;

			MeshProcessor processor = new MeshProcessor();
			List<CSVertexCompressed> newvertices;
			int[] newindex, revmap;
			// MakeProgressiveMesh returns reordered vertices and faces plus revmap. Map then turns
			// each corner into the vertex index used when only nVerticesDest vertices are kept.
			processor.MakeProgressiveMesh(m_vertices, m_index, out newvertices, out newindex, out revmap);

			// A target above the number of vertices the processor produced is lowered to that
			// number.
			if (nVerticesDest > newvertices.Count)
			{
				nVerticesDest = newvertices.Count;
			}
			// уничтожим старые слишком детальные вершины
			m_vertices.Clear();
			// The mesh is rebuilt through AddTriangleFace, so the duplicate list and index must be
			// emptied with the vertices. Otherwise AddVertex would return indices into the removed
			// vertex list.
			m_uniqueVertices.Clear();
			m_index.Clear();

			//----------------------------------------------------------------------------
			ushort[] materials = m_indexMaterial.ToArray();
			// The face materials are copied first and then read by face position i of newindex
			// while the list is rebuilt.
			m_indexMaterial.Clear();
			int nIndexOfThree = newindex.Length / 3;
			for (int i = 0; i < nIndexOfThree; i++)
			{
				// A face whose corners map to the same reduced vertex has collapsed and is
				// dropped. Example: if corners 4 and 9 both map to 4, then a == b and the face is
				// skipped.
				int a = MeshProcessor.Map(revmap, newindex[i * 3 + 0], nVerticesDest);
				int b = MeshProcessor.Map(revmap, newindex[i * 3 + 1], nVerticesDest);
				int c = MeshProcessor.Map(revmap, newindex[i * 3 + 2], nVerticesDest);

				if (a != b && b != c && c != a)
				{
					// Setting the current material per face gives each rebuilt face its old
					// material. After the loop the current material stays at the last kept face's
					// value.
					m_nCurrentMaterial = materials[i];
					// Normals are not kept: with bNoNormal set, every rebuilt vertex stores (-1,
					// -1, -1). AddTriangleFace also drops faces whose corner positions are exactly
					// equal.
					AddTriangleFace(newvertices[a].Position, newvertices[b].Position, newvertices[c].Position, true);
				}
			}
			return true;
		}
		//----------------------------------------------------------------------------
		public CSBox CalculateBoundingBox()
		{
			// Builds an axis-aligned box from the minimum corner and size, both rounded through
			// 32-bit vectors. A mesh without usable extents gives a default-constructed box.
			CSExtents extents = CalculateExtents();
			if (extents == null)
				return new CSBox();

			CSVector3 vtSize = extents.Size.To32BitVector();
			return new CSBox
			{
				Origin = (CSVectorD3)extents.MinPoint.To32BitVector(),
				AxisX = (CSVectorD3)CSVector3.AxisX,
				AxisY = (CSVectorD3)CSVector3.AxisY,
				AxisZ = (CSVectorD3)CSVector3.AxisZ,
				Length = vtSize.x,
				Width = vtSize.y,
				Height = vtSize.z
			};
		}
		//----------------------------------------------------------------------------
		public CSExtents CalculateExtents(CSMatrixD mtTransform = null)
		{
			// Returns null for an empty mesh, when no point was collected, or when any side
			// exceeds 1e7. Callers must handle null rather than an empty extents object.
			CSExtents extents = new CSExtents();

			if (IsEmpty)
				return null;

			// For no transform or a pure translation, the untransformed extents are collected and
			// then shifted as a whole, which gives the same box as shifting every point.
			if (mtTransform == null || mtTransform.IsIdentity || mtTransform.IsTranslationOnly)
			{
				foreach (CSVertexCompressed vertex in Vertices)
					extents.AddPoint((CSVectorD3)vertex.Position);

				foreach (CSCurve curve in CurvesIsolines.Curves)
					curve.CalculateExtents(extents);

				foreach (CSCurve curve in CurvesGraphics.Curves)
					curve.CalculateExtents(extents);

				// Only a translation reaches this shift; null and identity leave the collected box
				// as is.
				if (mtTransform != null && mtTransform.IsTranslationOnly)
					extents.TransformBy(mtTransform);
			}
			else
			{
				foreach (CSVertexCompressed vertex in Vertices)
					extents.AddPoint(mtTransform.TransformPoint(vertex.Position));
				foreach (CSCurve curve in CurvesGraphics.Curves)
					curve.CalculateExtents(extents, mtTransform);
				foreach (CSCurve curve in CurvesIsolines.Curves)
					curve.CalculateExtents(extents, mtTransform);
			}

			// Curves may add nothing, so a mesh with only empty curves also gives null here.
			if(!extents.IsSet)
				return null;

			CSVectorD3 size = extents.Size;
			// The 1e7 limit on each axis turns an extremely large box into null, the same result
			// as an empty mesh.
			if ( Math.Abs(size.x) > 10000000 || Math.Abs(size.y) > 10000000 || Math.Abs(size.z) > 10000000)
					return null;

			return extents;
		}

		//----------------------------------------------------------------------------
		public bool IntersectBox(CSBox box)
		{
			// Returns true on the first face or curve that touches the box; graphic curves are
			// tested before isolines.
			if (IsEmpty)
				return false;

			CSExtents boxExtents = box.GetExtents();
			CSExtents faceExtents = new CSExtents();

			// Each face first gets its own axis-aligned extents, so the exact triangle test runs
			// only for faces whose bounds overlap the box.
			for (int i = 0; i < m_index.Count / 3; i++)
			{
				var pt1 = (CSVectorD3)m_vertices[m_index[i * 3]].Position;
				var pt2 = (CSVectorD3)m_vertices[m_index[i * 3 + 1]].Position;
				var pt3 = (CSVectorD3)m_vertices[m_index[i * 3 + 2]].Position;

				faceExtents.Reset();
				faceExtents.AddPoint(pt1);
				faceExtents.AddPoint(pt2);
				faceExtents.AddPoint(pt3);

				// faceExtents is reused and reset each pass, so no allocation happens per face.
				if (faceExtents.IsIntersects(boxExtents))
					if (box.IntersectTriangle(pt1, pt2, pt3))
						return true;
			}


			foreach (CSCurve curve in CurvesGraphics.Curves)
			{
				if (curve.IntersectBox(box))
					return true;
			}
			foreach (CSCurve curve in CurvesIsolines.Curves)
			{
				if (curve.IntersectBox(box))
					return true;
			}

			return false;
		}

		//----------------------------------------------------------------------------
		//----------------------------------------------------------------------------
		public class CSVertexIndex : IComparable<CSVertexIndex>
		{
			// сетка, индекс вершин
			// сортировка по вершинам (из-за реализации IComparable)
			public CSVertexCompressed vertex;
			/// <summary>
			/// Position of the vertex in m_vertices; stays -1 until AddVertex inserts the entry.
			/// </summary>
			public int nMeshIdx = -1;

			//----------------------------------------------------------------------------
			public int CompareTo(CSVertexIndex other)
			{
				// Vertices within 0.001 of each other compare equal. The sorted list then treats
				// them as one vertex, which is how near-duplicate corners merge.
				return vertex.CompareTo(other.vertex, (float)0.001);
			}
		}

		//----------------------------------------------------------------------------
		public int AddVertex(CSVertexCompressed vertex)
		{
			// Looks up the vertex in the sorted m_uniqueVertices with the 0.001 tolerance. A hit
			// returns the stored index and adds nothing.
			CSVertexIndex newIndex = new CSVertexIndex();
			newIndex.vertex = vertex;
			int bInsert = m_uniqueVertices.BinarySearch(newIndex);
			if (bInsert >= 0)
			{
				return m_uniqueVertices[bInsert].nMeshIdx;
			}

			// On a miss, BinarySearch returns the bitwise complement of the insertion point, so
			// the list stays sorted. Example: in an empty list the result is -1, ~(-1) is 0, and
			// the first vertex gets index 0.
			m_uniqueVertices.Insert(~bInsert, newIndex);
			newIndex.nMeshIdx = m_vertices.Count;
			m_vertices.Add(newIndex.vertex);

			return newIndex.nMeshIdx;
		}

		//----------------------------------------------------------------------------
		public void AddIndex(int nIndex)
		{
			// Appends a raw vertex index with no range check and no material entry. Anyone using
			// this must keep MaterialIndex at one entry per three indices.
			m_index.Add(nIndex);
		}

		//----------------------------------------------------------------------------
		public void AddTriangleFace(CSVector3 pt1, CSVector3 pt2, CSVector3 pt3, bool bNoNormal = true)
		{
			// A face with two exactly equal corners is ignored entirely: no index and no material
			// entry are added.
			if (pt1 == pt2 || pt2 == pt3 || pt3 == pt1)
				return;

			// The face normal is (pt2 - pt1) × (pt2 - pt3), normalized. It is stored only when
			// bNoNormal is false.
			CSVector3 normal = (pt2 - pt1).Cross(pt2 - pt3);
			normal.Normalize();

			// By default every vertex stores (-1, -1, -1) as its normal, and these vertices then
			// also compare against each other by that value.
			CSVector3 normalStore = new CSVector3(-1, -1, -1);
			if (!bNoNormal)
				normalStore = normal;

			CSVertexCompressed vertex1 = new CSVertexCompressed(pt1, normalStore);
			CSVertexCompressed vertex2 = new CSVertexCompressed(pt2, normalStore);
			CSVertexCompressed vertex3 = new CSVertexCompressed(pt3, normalStore);

			// Each corner goes through AddVertex, so corners shared with earlier faces reuse the
			// existing vertex index.
			m_index.Add(AddVertex(vertex1));
			m_index.Add(AddVertex(vertex2));
			m_index.Add(AddVertex(vertex3));
			// Exactly one material entry per added face keeps MaterialIndex parallel to the face
			// triples.
			m_indexMaterial.Add(m_nCurrentMaterial);
		}

		/// <summary>
		/// Load paths set this to the version read from the stream before calling the version
		/// readers; ReadOldVersion14 branches on it.
		/// </summary>
		private float m_fVersionLoad = LAST_VERSION;
		/// <summary>
		/// Raw UTF-16 bytes of the name, written and read with an Int32 length prefix.
		/// </summary>
		private byte[] m_meshName = new byte[0];
		private CSCurves m_curvesGraphics = new CSCurves();
		private CSCurves m_curvesIsolines = new CSCurves();
		private List<CSMaterial> m_materials = new List<CSMaterial>();
		/// <summary>
		/// Index into m_materials stamped on each new face and curve; it is only a ushort.
		/// </summary>
		private ushort m_nCurrentMaterial = 0;
		private List<CSVertexCompressed> m_vertices = new List<CSVertexCompressed>();
		/// <summary>
		/// Kept sorted by vertex with the 0.001 tolerance, parallel to m_vertices through nMeshIdx,
		/// and used only for duplicate lookup.
		/// </summary>
		private List<CSVertexIndex> m_uniqueVertices = new List<CSVertexIndex>();
		/// <summary>
		/// Three entries per face, each an index into m_vertices.
		/// </summary>
		private List<int> m_index = new List<int>();
		/// <summary>
		/// One material index per face, parallel to the face triples in m_index.
		/// </summary>
		private List<ushort> m_indexMaterial = new List<ushort>();
		private string m_strLoadIntro = String.Empty;
		
		//----------------------------------------------------------------------------
		public CSMesh()
		{
			// A new mesh starts in the same state as after Clear, named "CLMesh".
			Clear();
		}

		//----------------------------------------------------------------------------
		public void Clear()
		{
			// Resets the mesh to a new, empty state. The curve collections are replaced with new
			// objects, so references obtained earlier through CurvesGraphics or CurvesIsolines no
			// longer belong to this mesh.
			m_fVersionLoad = LAST_VERSION;
			Name = "CLMesh";
			m_strLoadIntro = String.Empty;
			m_curvesGraphics = new CSCurves();
			m_curvesIsolines = new CSCurves();
			m_materials.Clear();
			m_nCurrentMaterial = 0;
			m_vertices.Clear();
			m_uniqueVertices.Clear();
			m_index.Clear();
			m_indexMaterial.Clear();
		}

		//----------------------------------------------------------------------------
		public bool IsEmpty
		{
			get
			{ // Нет вершин или граней, а также нет кривых и изолиний
				// A mesh lacking vertices or faces is empty only if it also has no curves of
				// either kind, so a mesh with only curves is not empty.
				return m_vertices.Count == 0 || m_index.Count == 0 ? (m_curvesGraphics.Count == 0 && m_curvesIsolines.Count == 0) :  false;
			}
		}

		//----------------------------------------------------------------------------
		private static void CheckRemainingLength(BinaryReader reader, long nRequired)
		{
			// Throws when fewer bytes remain than nRequired; the readers use it as a lower bound
			// before allocating lists.
			if (nRequired > reader.BaseStream.Length - reader.BaseStream.Position)
				throw new Exception(@"Wrong mesh data! Unexpected end of data.");
		}

		//----------------------------------------------------------------------------
		internal void ReadVersion15(BinaryReader reader)
		{
			// Reads the 1.5 layout in this order: block header, 40-byte header, name, materials,
			// vertices, 16- or 32-bit indices, face attribute table, then graphic curves.
			CSBlockHeader blockH = new CSBlockHeader(reader);
			if (blockH.nBlockType != CSBlockHeader.MSM_BLOCK_TYPE_MESH)
			{
				throw new Exception(@"Переданные данные не содержат определения сетки. Тип: " + blockH.nBlockType);
			}

			CS3DHeader15 mh = new CS3DHeader15(reader);
			mh.CheckForWrongData();
			// Minimum bytes needed: 12 per vertex, 2 per index and 12 per attribute record.
			// Example: 100 vertices, 300 indices and 2 records need 1200 + 600 + 24 = 1824.
			CheckRemainingLength(reader, (long)mh.nVertices * 12 + (long)mh.nVertIndex * 2 + (mh.nVertIndex > 0 ? (long)mh.nFacesAttrTableSize * 12 : 0L));

			// The name is an Int32 byte count followed by that many bytes.
			m_meshName = reader.ReadBytes(reader.ReadInt32());

			m_materials = new List<CSMaterial>((int)mh.nMaterials);
			for (int i = 0; i < mh.nMaterials; i++)
				m_materials.Add(new CSMaterial(reader));

			// File vertices that merge in AddVertex get the same mesh index, so file indices are
			// translated through reIndex. Example: if file vertices 0 and 3 lie within 0.001,
			// reIndex[3] is 0.
			int[] reIndex = new int[mh.nVertices];

			if (mh.nVertices > 0)
			{
				m_vertices = new List<CSVertexCompressed>((int)mh.nVertices);
				m_uniqueVertices = new List<CSVertexIndex>((int)mh.nVertices);

				for (int i = 0; i < mh.nVertices; i++)
					reIndex[i] = AddVertex(CSVertexCompressed.ReadCompressed(reader));
			}

			m_index = new List<int>((int)mh.nVertIndex);
			m_indexMaterial = new List<ushort>((int)mh.nVertIndex / 3);

			if (mh.nVertIndex > 0)
			{
				// Indices are 32-bit when the header's vertex count is at least 65535, otherwise
				// 16-bit. SaveVersion20 uses the same test, so the two must change together.
				bool need32BitIdx = mh.nVertices >= UInt16.MaxValue;
				for (int i = 0; i < mh.nVertIndex; i++)
				{
					if (need32BitIdx)
						m_index.Add(reIndex[(int)reader.ReadUInt32()]);
					else
						m_index.Add(reIndex[(int)reader.ReadUInt16()]);
				}

				List<CSAttributeTableRecord> fTable = new List<CSAttributeTableRecord>((int)mh.nFacesAttrTableSize);
				for (int i = 0; i < mh.nFacesAttrTableSize; i++)
					fTable.Add(new CSAttributeTableRecord(reader));
				
				// fill materials
				for (int i = 0; i < mh.nVertIndex / 3; i++)
					m_indexMaterial.Add(0);

				// Faces start at material 0, and each record overwrites its range; faces not
				// covered by any record keep 0.
				foreach (CSAttributeTableRecord rec in fTable)
				{
					// The sum is taken in long so a large start plus count cannot wrap in uint.
					// Example: start 10 and count 5 with 12 faces gives 15 > 12 and throws.
					if ((long)rec.m_nFaceStart + rec.m_nFaceCount > m_indexMaterial.Count)
						throw new Exception(@"Wrong mesh data! Faces attribute range: " + rec.m_nFaceStart + ", " + rec.m_nFaceCount);
					for (uint i = rec.m_nFaceStart; i < rec.m_nFaceStart + rec.m_nFaceCount; i++)
						m_indexMaterial[(int)i] = (ushort)rec.m_nAttribute;
				}
			}

			// The 1.5 layout carries only graphic curves, so isolines stay as Clear left them.
			m_curvesGraphics = new CSCurves(reader, (int) mh.nCurves, (int) mh.nCurvesAttrTableSize);
		}

		//----------------------------------------------------------------------------
		internal void ReadVersion20(BinaryReader reader)
		{
			// Same sequence as ReadVersion15 with the 52-byte header, which adds isoline counts;
			// isolines are read right after graphic curves.
			CSBlockHeader blockH = new CSBlockHeader(reader);
			if (blockH.nBlockType != CSBlockHeader.MSM_BLOCK_TYPE_MESH)
			{
				throw new Exception(@"Переданные данные не содержат определения сетки. Тип: " + blockH.nBlockType);
			}

			CS3DHeader20 mh = new CS3DHeader20(reader);
			mh.CheckForWrongData();
			// Same lower bound as in ReadVersion15; curve sizes are not part of it.
			CheckRemainingLength(reader, (long)mh.nVertices * 12 + (long)mh.nVertIndex * 2 + (mh.nVertIndex > 0 ? (long)mh.nFacesAttrTableSize * 12 : 0L));

			m_meshName = reader.ReadBytes(reader.ReadInt32());

			m_materials = new List<CSMaterial>((int)mh.nMaterials);
			for (int i = 0; i < mh.nMaterials; i++)
				m_materials.Add(new CSMaterial(reader));

			int[] reIndex = new int[mh.nVertices];

			if (mh.nVertices > 0)
			{
				m_vertices = new List<CSVertexCompressed>((int)mh.nVertices);
				m_uniqueVertices = new List<CSVertexIndex>((int)mh.nVertices);

				for (int i = 0; i < mh.nVertices; i++)
					reIndex[i] = AddVertex(CSVertexCompressed.ReadCompressed(reader));
			}

			m_index = new List<int>((int)mh.nVertIndex);
			m_indexMaterial = new List<ushort>((int)mh.nVertIndex / 3);

			if (mh.nVertIndex > 0)
			{
				bool need32BitIdx = mh.nVertices >= UInt16.MaxValue;
				for (int i = 0; i < mh.nVertIndex; i++)
				{
					if (need32BitIdx)
						m_index.Add(reIndex[(int)reader.ReadUInt32()]);
					else
						m_index.Add(reIndex[(int)reader.ReadUInt16()]);
				}

				List<CSAttributeTableRecord> fTable = new List<CSAttributeTableRecord>((int)mh.nFacesAttrTableSize);
				for (int i = 0; i < mh.nFacesAttrTableSize; i++)
					fTable.Add(new CSAttributeTableRecord(reader));

				// fill materials
				for (int i = 0; i < mh.nVertIndex / 3; i++)
					m_indexMaterial.Add(0);

				foreach (CSAttributeTableRecord rec in fTable)
				{
					if ((long)rec.m_nFaceStart + rec.m_nFaceCount > m_indexMaterial.Count)
						throw new Exception(@"Wrong mesh data! Faces attribute range: " + rec.m_nFaceStart + ", " + rec.m_nFaceCount);
					for (uint i = rec.m_nFaceStart; i < rec.m_nFaceStart + rec.m_nFaceCount; i++)
						m_indexMaterial[(int)i] = (ushort)rec.m_nAttribute;
				}
			}

			// Graphic curves must be read before isolines because that is the order SaveVersion20
			// writes them.
			m_curvesGraphics = new CSCurves(reader, (int)mh.nCurvesGraphics, (int)mh.nCurvesGraphicsAttrTableSize);
			m_curvesIsolines = new CSCurves(reader, (int)mh.nCurvesIsolines, (int)mh.nCurvesIsolinesAttrTableSize);
		}

		//----------------------------------------------------------------------------
		internal void ReadVersion21(Stream zipStream)
		{
			// Inflates everything from the stream's current position, which LoadFromStream leaves
			// right after the version float, into memory, then parses it as the 2.0 layout
			// starting at its block header.
			MemoryStream tempStream = new MemoryStream();
			// leaveOpen is true, so disposing the inflater does not close the caller's stream.
			using (var deflateStream = new DeflateStream(zipStream, CompressionMode.Decompress, true))
			{
				byte[] buf = new byte[1024000];
				int len;
				while ((len = deflateStream.Read(buf, 0, buf.Length)) != 0)
					tempStream.Write(buf, 0, len);
			}
			// Rewinds the inflated copy so ReadVersion20 starts at its first byte.
			tempStream.Seek(0, SeekOrigin.Begin);
			BinaryReader reader = new BinaryReader(tempStream);
			ReadVersion20(reader);
		}
		//----------------------------------------------------------------------------
		internal void ReadVersion16(Stream zipStream)
		{
			// Same as ReadVersion21, but the inflated bytes are parsed as the 1.5 layout.
			MemoryStream tempStream = new MemoryStream();
			using (var deflateStream = new DeflateStream(zipStream, CompressionMode.Decompress, true))
			{
				byte[] buf = new byte[1024000];
				int len;
				while ((len = deflateStream.Read(buf, 0, buf.Length)) != 0)
				{
					tempStream.Write(buf, 0, len);
				}
			}
			tempStream.Seek(0, SeekOrigin.Begin);
			BinaryReader reader = new BinaryReader(tempStream);
			ReadVersion15(reader);
		}

		//----------------------------------------------------------------------------
		internal void ReadOldVersion14(BinaryReader reader)
		{
			// get header
			CS3DHeader14 mh = new CS3DHeader14();

			// Before 1.3 the header is five uint fields with no flags: normals exist only before
			// 1.2, an index is always present, and bHasMaterialArrays keeps its default of true.
			// From 1.3 the full 44-byte header is read. These old layouts have no block header.
			if (m_fVersionLoad < 1.3f)
			{
				mh.nMaterials = reader.ReadUInt32();
				mh.nVertices = reader.ReadUInt32();
				mh.nVertIndex = reader.ReadUInt32();
				mh.nCurves = reader.ReadUInt32();
				mh.nSize = reader.ReadUInt32();

				// Depends on m_fVersionLoad having been set by LoadFromStream before this call.
				mh.bHasNormals = m_fVersionLoad < 1.2f;
				mh.bHasIndex = true;

				mh.nCurvesSize = 0;
			}
			else
			{
				// The reading constructor already runs CheckForWrongData; it runs again below for
				// both header kinds.
				mh = new CS3DHeader14(reader);
			}
			mh.CheckForWrongData();

			// Name, materials and curves are read whatever the vertex counts; vertices, indices
			// and face materials only when both counts are positive.
			m_meshName = reader.ReadBytes(reader.ReadInt32());

			m_materials = new List<CSMaterial>((int)mh.nMaterials);
			for (int i = 0; i < mh.nMaterials; i++)
				m_materials.Add(new CSMaterial(reader));

			if (mh.nVertices > 0 && mh.nVertIndex > 0)
			{
				int nFaces = (int)mh.nVertIndex / 3;
				m_vertices = new List<CSVertexCompressed>((int)mh.nVertices);
				m_uniqueVertices = new List<CSVertexIndex>((int)mh.nVertices);
				// As in the newer readers, file indices are translated through reIndex because
				// merged vertices share one mesh index.
				int[] reIndex = new int[mh.nVertices];

				for (int i = 0; i < mh.nVertices; i++)
				{
					CSVertexCompressed vtx = new CSVertexCompressed(reader, mh.bHasNormals);
					reIndex[i] = AddVertex(vtx);
				}

				// Old indices are always 32-bit.
				if (mh.bHasIndex)
				{
					m_index = new List<int>((int)mh.nVertIndex);

					for (int i = 0; i < mh.nVertIndex; i++)
						m_index.Add(reIndex[(int)reader.ReadUInt32()]);
				}

				m_indexMaterial = new List<ushort>(nFaces);

				bool sizeError = false;
				// Face materials come from one of three sources: a per-face uint array (only when
				// no attribute table is given), an attribute table, or material 0 for every face.
				if (mh.bHasMaterialArrays)
				{
					// Having both a per-face array and an attribute table is treated as a size
					// error.
					if (mh.nFacesAttrTableSize == 0)
					{
						for (int i = 0; i < nFaces; i++)
						{
							// Each per-face value is a uint narrowed to ushort and must be below
							// the material count. The first bad value stops reading and triggers
							// the fallback below.
							ushort materialI = (ushort)reader.ReadUInt32();
							if (materialI >= mh.nMaterials)
							{
								sizeError = true;
								break;
							}

							m_indexMaterial.Add(materialI);
						}
					}
					else
					{
						sizeError = true;
					}
				}
				else if (mh.nFacesAttrTableSize > 0)
				{
					// Records are read fully before any face is assigned, and the face list starts
					// at material 0.
					List<CSAttributeTableRecord> fTable = new List<CSAttributeTableRecord>((int)mh.nFacesAttrTableSize);
					for (int i = 0; i < mh.nFacesAttrTableSize; i++)
					{
						fTable.Add(new CSAttributeTableRecord(reader));
					}

					// fill materials
					for (int i = 0; i < nFaces; i++)
						m_indexMaterial.Add(0);

					foreach (CSAttributeTableRecord rec in fTable)
					{
						ushort materialI = (ushort)rec.m_nAttribute;
						// A record naming an unknown material or running past the last face stops
						// processing and triggers the fallback.
						if (materialI >= mh.nMaterials || (rec.m_nFaceStart + rec.m_nFaceCount) > m_index.Count / 3)
						{
							sizeError = true;
							break;
						}

						for (uint i = rec.m_nFaceStart; i < rec.m_nFaceStart + rec.m_nFaceCount; i++)
							m_indexMaterial[(int)i] = materialI;
					}
				}
				else
				{
					// fill default materials
					for (int i = 0; i < nFaces; i++)
						m_indexMaterial.Add(0);
				}

				// On any material error, every face falls back to material 0. The method then
				// returns before the graphic curves are read.
				if (sizeError == true)
				{
					// fill default materials
					m_indexMaterial.Clear();
					for (int i = 0; i < nFaces; i++)
						m_indexMaterial.Add(0);
					return;
				}
			}

			// curves
			m_curvesGraphics = new CSCurves(reader, (int)mh.nCurves, (int)mh.nCurvesAttrTableSize);
		}

		//----------------------------------------------------------------------------
		public void LoadFromBuffer(byte[] data)
		{
			// The MemoryStream over the buffer is disposed after loading.
			using (MemoryStream stream = new MemoryStream(data))
			{
				LoadFromStream(stream);
			}
		}

		//----------------------------------------------------------------------------
		public void LoadFromStream(Stream stream)
		{
			// All state is reset first, so a load replaces the mesh completely. An exception
			// partway leaves only what was read before it.
			Clear();
			// The mesh must start at position 0 of a seekable stream.
			stream.Seek(0, SeekOrigin.Begin);

			// Disposing the BinaryReader also closes the given stream, so the caller cannot use it
			// after loading.
			using (BinaryReader reader = new BinaryReader(stream))
			{
				// get msm header
				byte[] bHeader = reader.ReadBytes((int)meshIntroLength);
				// The intro is kept only for IntroString; nothing checks its content.
				m_strLoadIntro = Encoding.Unicode.GetString(bHeader);

				m_fVersionLoad = reader.ReadSingle();
                // 0.0001 is added because float versions sit slightly below their decimal value.
                // Example: 2.1f is about 2.0999999; adding 0.0001 and multiplying by 1000 gives
                // 2100.0999, truncated to 2100. Without it the result would be 2099, and the 2.0
                // reader would run on compressed data.
                int nVersion = (int)(((double)m_fVersionLoad + 0.0001) * 1000);
                // Versions below 1.09 or above LAST_VERSION by more than 0.001 are rejected before
                // any further byte is read.
                if (nVersion < 1090 || m_fVersionLoad > ModelStudio.Graphics3D.CSMesh.LAST_VERSION + 0.001f)
                    throw new Exception("Unsupported mesh version: " + m_fVersionLoad);
                // Ranges: below 1490 goes to the old reader, 1490–1599 to 1.5, 1600–1999 to
                // compressed 1.5, 2000–2099 to 2.0, and 2100 or more to compressed 2.0. The
                // compressed readers take the raw stream because the inflater must start at the
                // stream's current byte.
                if (nVersion < 1490)
					ReadOldVersion14(reader);
				else if (nVersion < 1600)
					ReadVersion15(reader);
				else if (nVersion < 2000)
					ReadVersion16(stream);
				else if (nVersion < 2100)
					ReadVersion20(reader);
				else
					ReadVersion21(stream);
			}
		}

		//----------------------------------------------------------------------------
		internal List<CSAttributeTableRecord> GenerateMaterialsTable() // construct table
		{
			// Builds the face attribute table. With one material it returns a single record
			// covering all faces and leaves face order alone. Otherwise it reorders the mesh's own
			// faces by ascending material, so each material covers one contiguous range. No faces
			// gives an empty table.
			if (m_index.Count == 0 || m_indexMaterial.Count == 0)
				return new List<CSAttributeTableRecord>();

			// Uses the face material count as the face count, so it relies on MaterialIndex having
			// exactly one entry per face triple.
			int nTotalFaces = m_indexMaterial.Count;
			List<UInt16> materialList = new List<ushort>();
			for (int i = 0; i < nTotalFaces; i++)
			{
				UInt16 materialI = m_indexMaterial[i];

				// Collects the distinct materials in ascending order by binary search and
				// insertion. Example: face materials [2, 0, 2] give [0, 2].
				int bInsert = materialList.BinarySearch(materialI);
				if (bInsert < 0)
				{
					materialList.Insert(~bInsert, materialI); // binary sort
				}
			}
			List<CSAttributeTableRecord> flat = new List<CSAttributeTableRecord>(materialList.Count);

			// A mesh with one material needs one record (material, 0, face count) and no
			// reordering.
			if (materialList.Count == 1)
			{
				CSAttributeTableRecord rec = new CSAttributeTableRecord((uint)materialList.First(), 0, (uint)nTotalFaces);
				flat.Add(rec);
				return flat;
			}

			// Copies are taken because m_index and m_indexMaterial are cleared and refilled from
			// them below.
			List<int> indexes = new List<int>(m_index);
			List<ushort> materials = new List<ushort>(m_indexMaterial);

			m_index.Clear();
			m_indexMaterial.Clear();
			// Each pass scans every face, so the cost is faces × distinct materials. Example: [2,
			// 0, 2] is rewritten as faces 1, 0, 2 with records (0, 0, 1) and (2, 1, 2).
			foreach (UInt16 materialI in materialList)
			{
				// The start of each range is the number of faces already written back.
				uint faceStart = (uint)m_indexMaterial.Count;

				for (int i = 0; i < nTotalFaces; i++)
				{
					if (materials[i] == materialI)
					{
						m_index.Add(indexes[i * 3]);
						m_index.Add(indexes[i * 3 + 1]);
						m_index.Add(indexes[i * 3 + 2]);

						m_indexMaterial.Add(materialI);
					}
				}

				// A material with no faces would give an empty range and is skipped, although
				// every listed material occurs at least once.
				uint faceCount = (uint)m_indexMaterial.Count - faceStart;
				if (faceCount != 0)
					flat.Add(new CSAttributeTableRecord((uint)materialI, faceStart, faceCount));
			}

			return flat;
		}

		//----------------------------------------------------------------------------
		public byte[] Save(bool bNotCompressed = false)
		{
			// Saving is compressed unless bNotCompressed is set; the bytes are everything written
			// to a new MemoryStream.
			using (var stream = new MemoryStream())
			{
				SaveToStream(stream, bNotCompressed);
				return stream.ToArray();
			}
		}

		//----------------------------------------------------------------------------
		internal void SaveVersion20(Stream stream)
		{
			// Writes the uncompressed 2.0 file. It computes the exact byte count first, sets the
			// stream to that length, writes, then checks the final position against the count. The
			// target stream is expected to start empty at position 0, and an empty mesh throws.
			if (IsEmpty)
				throw (new Exception("Can not save empty mesh"));

			// The fixed 120 bytes are 54 intro, 4 version, 6 block header, 52 mesh header and 4
			// name length. Materials are counted at 85 bytes each, which must equal what
			// CSMaterial.Save writes.
			long nHeaderLength = 24 + 96 + m_meshName.Length + 85 * m_materials.Count;
			// Called before the counts are taken because it may reorder m_index and
			// m_indexMaterial; saving therefore changes the mesh's face order.
			var tmpTable = GenerateMaterialsTable();

			CS3DHeader20 mh = new CS3DHeader20();
			mh.nMaterials = (uint)m_materials.Count;
			mh.nVertices = (uint)m_vertices.Count;
			mh.nVertIndex = (uint)m_index.Count;
			mh.nFacesAttrTableSize = (uint)tmpTable.Count;
			mh.nEdgeVisibleArraySize = 0;
			mh.nOsnapPointsArraySize = 0;

			mh.nCurvesGraphics = (uint)m_curvesGraphics.Count;
			mh.nCurvesGraphicsAttrTableSize = (uint)m_curvesGraphics.CountMaterialsTable();
			mh.nCurvesGraphicsSize = (uint)m_curvesGraphics.Size;

			mh.nCurvesIsolines = (uint)m_curvesIsolines.Count;
			mh.nCurvesIsolinesAttrTableSize = (uint)m_curvesIsolines.CountMaterialsTable();
			mh.nCurvesIsolinesSize = (uint)m_curvesIsolines.Size;

			if (m_vertices != null && m_vertices.Count > 0)
			{
				mh.nVertices = (uint)m_vertices.Count;
				// 15 bytes per vertex: 12 for the position and 3 for the compressed normal,
				// matching SaveCompressed.
				nHeaderLength += m_vertices.Count * 12; // CSVertexCompressed.FloatCoordSize
				nHeaderLength += m_vertices.Count * 3; // CSVertexCompressed.CompressedNormalSize
			}

			// Must use the same 65535 test as the readers, or the index width would be misread.
			bool need32BitIdx = mh.nVertices >= UInt16.MaxValue;
			if (need32BitIdx)
				nHeaderLength += m_index.Count * 4;
			else
				nHeaderLength += m_index.Count * 2;

			if (tmpTable != null)
				nHeaderLength += tmpTable.Count * 12;

			if (m_curvesGraphics != null)
				nHeaderLength += mh.nCurvesGraphicsSize;

			if (m_curvesIsolines != null)
				nHeaderLength += mh.nCurvesIsolinesSize;

			// allocate buffer
			stream.SetLength(nHeaderLength);
			// The mesh size and the block size both equal the full byte count including the intro.
			// The header check then requires the curve sizes to be below it.
			mh.nMeshSize = (uint)nHeaderLength;

			// Write to the buffer
			BinaryWriter writer = new BinaryWriter(stream);

			// Write intro (unicode)
			String strMsm = "ModelStudio 3D Mesh v." + LAST_VERSION_NOCOMP.ToString("0.000",  CultureInfo.InvariantCulture);
			// LAST_VERSION_NOCOMP is formatted with the invariant culture and three decimals, so
			// the intro is always 27 characters, matching meshIntroLength.
			byte[] buf = Encoding.Unicode.GetBytes(strMsm);
			writer.Write(buf);
			// This version float is what LoadFromStream dispatches on, so an uncompressed file
			// always reads as 2.0.
			writer.Write(LAST_VERSION_NOCOMP);

			// Write Block header
			CSBlockHeader blockHeader = new CSBlockHeader(CSBlockHeader.MSM_BLOCK_TYPE_MESH);
			// The type-only constructor leaves the size at 0, and WriteToStream rejects sizes
			// below 6, so it must be set here.
			blockHeader.nBlockSize = (uint)nHeaderLength;
			blockHeader.WriteToStream(writer);

			// WriteToStream runs CheckForWrongData before writing, so an inconsistent header
			// throws at this point.
			mh.WriteToStream(writer);
			writer.Write(m_meshName.Length);
			writer.Write(m_meshName);
			for (int i = 0; i < mh.nMaterials; i++)
				m_materials[i].Save(writer);

			for (int i = 0; i < mh.nVertices; i++)
				m_vertices[i].SaveCompressed(writer);

			for (int i = 0; i < mh.nVertIndex; i++)
			{
				if (need32BitIdx)
					writer.Write((UInt32)m_index[i]);
				else
					writer.Write((UInt16)m_index[i]);
			}

			if (tmpTable != null)
				for (int i = 0; i < tmpTable.Count; i++)
					tmpTable[i].Save(writer);

			// curves
			if (m_curvesGraphics != null)
				m_curvesGraphics.Save(writer);

			// curves
			if (m_curvesIsolines != null)
				m_curvesIsolines.Save(writer);

			// stream length must be equal to nMeshSize
			if (stream.Position != mh.nMeshSize)
				throw (new Exception("Error writing Mesh"));
		}

		//----------------------------------------------------------------------------
		public void SaveToStream(Stream stream, bool bNotCompressed = false)
		{
			// Uncompressed saving writes the 2.0 file straight to the target.
			if (bNotCompressed)
			{
				SaveVersion20(stream);
				return;
			}

			// The writer is not disposed, so the target stream stays open for the deflater and for
			// the caller.
			BinaryWriter writer = new BinaryWriter(stream);

			// Write intro (unicode)
			String strMsm = "ModelStudio 3D Mesh v." + LAST_VERSION.ToString("0.000", CultureInfo.InvariantCulture);
			// The compressed file's intro and version float stay uncompressed so LoadFromStream
			// can read them before choosing ReadVersion21.
			byte[] buf = Encoding.Unicode.GetBytes(strMsm);
			writer.Write(buf);
			writer.Write(LAST_VERSION);

			// The full 2.0 image is built in memory first so it can be passed to the deflater.
			using (MemoryStream tempStream = new MemoryStream())
			{
				SaveVersion20(tempStream);

				// Skips the image's own intro and version (54 + 4 = 58 bytes), so only the block
				// header onward is deflated. That is exactly where ReadVersion21 starts parsing
				// after inflating.
				tempStream.Seek(meshIntroLength + sizeof(float), SeekOrigin.Begin);
				// leaveOpen keeps the target open, and disposing the deflater at the end of the
				// block flushes its last compressed data.
				using (DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Compress, true))
				{
					byte[] buf1 = new byte[1024000];
					int len1;
					while ((len1 = tempStream.Read(buf1, 0, buf1.Length)) != 0)
						deflateStream.Write(buf1, 0, len1);
					return;
				}
			}
		}

		//----------------------------------------------------------------------------
		public int CompareTo(CSMesh other)
		{
			// Orders meshes by vertex, index, material, face material and curve counts, then by
			// index values, face materials, materials, curves and finally vertex positions with
			// fPointEps tolerance. The same geometry with a different face order compares unequal.
			if (m_vertices.Count != other.m_vertices.Count)
				return m_vertices.Count > other.m_vertices.Count ? 1 : -1;
			if (m_index.Count != other.m_index.Count)
				return m_index.Count > other.m_index.Count ? 1 : -1;
			if (this.Materials.Count != other.Materials.Count)
				return this.Materials.Count > other.Materials.Count ? 1 : -1;
			if (this.MaterialIndex.Count != other.MaterialIndex.Count)
				return this.MaterialIndex.Count > other.MaterialIndex.Count ? 1 : -1;
			if (this.CurvesGraphics.Count != other.CurvesGraphics.Count)
				return this.CurvesGraphics.Count > other.CurvesGraphics.Count ? 1 : -1;
			if (this.CurvesIsolines.Count != other.CurvesIsolines.Count)
				return this.CurvesIsolines.Count > other.CurvesIsolines.Count ? 1 : -1;

			// The counts are equal by this point, so indexing other's lists at the same positions
			// cannot run past their ends.
			for (int i = 0; i < m_index.Count; i++)
				if (m_index[i] != other.m_index[i])
					return m_index[i] > other.m_index[i] ? 1 : -1;

			for (int i = 0; i < m_indexMaterial.Count; i++)
				if (m_indexMaterial[i] != other.m_indexMaterial[i])
					return m_indexMaterial[i] > other.m_indexMaterial[i] ? 1 : -1;

			int cmp = 0;
			for (int i = 0; i < Materials.Count; i++)
			{
				cmp = Materials[i].CompareTo(other.Materials[i]);
				if (cmp != 0)
					return cmp;
			}

			cmp = m_curvesGraphics.CompareTo(other.m_curvesGraphics);
			if (cmp != 0)
				return cmp;

			cmp = m_curvesIsolines.CompareTo(other.m_curvesIsolines);
			if (cmp != 0)
				return cmp;

			// Vertices are compared last and with tolerance, so meshes whose coordinates differ by
			// less than fPointEps compare equal.
			for (int i = 0; i < m_vertices.Count; i++)
			{
				cmp = m_vertices[i].CompareTo(other.m_vertices[i], CCSRealFloatExtensions.fPointEps);
				if (cmp != 0)
					return cmp;
			}

			return 0;
		}

		//----------------------------------------------------------------------------
		public int CompareTo(Object obj)
		{
			// Null sorts before any mesh; an object of another type throws instead of returning a
			// value.
			if (obj == null)
				return 1;

			CSMesh other = obj as CSMesh;
			if (other == null)
				throw new Exception("Object is not a Mesh!");

			return CompareTo(other);
		}

		//----------------------------------------------------------------------------
		public override int GetHashCode()
		{
			// Sums index values, material hashes, face materials and curve hashes, each weighted
			// by its position. Vertex coordinates are not included, so meshes differing only by
			// small coordinate shifts get the same hash.
			int ret = 16;
			for (int i = 0; i < m_index.Count; i++)
				ret += m_index[i] * (991 + i % 590);

			for (int i = 0; i < Materials.Count; i++)
				ret += m_materials[i].GetHashCode() * (771 + i % 400);

			for (int i = 0; i < m_indexMaterial.Count; i++)
				ret += m_indexMaterial[i].GetHashCode() * (71 + i % 400);

			ret += m_curvesGraphics.GetHashCode() * 15 + m_curvesIsolines.GetHashCode() * 11;

			return ret;
		}

		//----------------------------------------------------------------------------
		public override string ToString()
		{
			// Placeholder {3} is the isoline count and {2} the vertex count, following the
			// argument order rather than the text order.
			return string.Format("Mesh Face={0} Curves={1} Isolines={3} Vertices={2}", Faces, m_curvesGraphics.Count, m_vertices.Count, m_curvesIsolines.Count);
		}

		// Helper classes to read and write
		//----------------------------------------------------------------------------
		public static readonly float LAST_VERSION = 2.1f; // 1.5 - до оптимизации размера, 1.6 - после оптимизации размера float
		/// <summary>
		/// LAST_VERSION (2.1) goes into compressed saves and LAST_VERSION_NOCOMP (2.0) into
		/// uncompressed ones, matching the ReadVersion21 and ReadVersion20 ranges.
		/// </summary>
		public static readonly float LAST_VERSION_NOCOMP = 2.0f; // 1.5 - до оптимизации размера, 1.6 - после оптимизации размера float
		//----------------------------------------------------------------------------
		public static readonly int MIN_SIZE = 24 + 74;

		//----------------------------------------------------------------------------
		internal class CSBlockHeader
		{
			//----------------------------------------------------------------------------
			public const int SIZE = 6;
			/// <summary>
			/// The 6-byte block header is a uint size followed by a ushort type. Readers of
			/// versions 1.5 and later throw unless the type is 100.
			/// </summary>
			public const ushort MSM_BLOCK_TYPE_MESH = 100;

			public uint nBlockSize;
			public ushort nBlockType;

			//----------------------------------------------------------------------------
			public CSBlockHeader(BinaryReader reader)
			{
				// Size is read before type, the same order WriteToStream writes them.
				nBlockSize = reader.ReadUInt32();
				nBlockType = reader.ReadUInt16();
				// Sizes below the 6 bytes of the header itself are rejected at once.
				if (nBlockSize < CSBlockHeader.SIZE)
					throw new Exception(@"Wrong block data. Type:" + nBlockType);
			}

			//----------------------------------------------------------------------------
			public void WriteToStream(BinaryWriter writer)
			{
				// A zero type is rejected along with an unset size, so a header made by the
				// type-only constructor needs nBlockSize set first.
				if (nBlockSize < CSBlockHeader.SIZE)
					throw new Exception(@"Wrong block data. Type:" + nBlockType);
				if (nBlockType == 0)
					throw new Exception(@"Wrong block Type:" + nBlockType);

				writer.Write(nBlockSize);
				writer.Write(nBlockType);
			}

			//----------------------------------------------------------------------------
			public CSBlockHeader(UInt16 nType)
			{
				// nBlockSize stays 0 here and must be filled in before writing.
				nBlockType = nType;
			}
		}

		//----------------------------------------------------------------------------
		internal class CS3DHeader15
		{
			//----------------------------------------------------------------------------
			public const int SIZE = 40;

			/// <summary>
			/// The 40-byte 1.5 header is ten uints, read and written in field order; changing the
			/// order breaks existing files.
			/// </summary>
			public uint nMaterials;
			public uint nVertices;
			public uint nVertIndex;
			public uint nFacesAttrTableSize;
			public uint nEdgeVisibleArraySize;	// n/a
			public uint nOsnapPointsArraySize;	// n/a
			public uint nCurves;
			public uint nCurvesSize;
			public uint nCurvesAttrTableSize;
			/// <summary>
			/// Total file size, used by CheckForWrongData as the upper bound for vertex, index and
			/// curve sizes.
			/// </summary>
			public uint nMeshSize;

			//----------------------------------------------------------------------------
			public CS3DHeader15()
			{
			}

			//----------------------------------------------------------------------------
			public CS3DHeader15(BinaryReader reader)
			{
				// Reading validates immediately, so a bad header throws before any list is
				// allocated.
				nMaterials = reader.ReadUInt32();
				nVertices = reader.ReadUInt32();
				nVertIndex = reader.ReadUInt32();
				nFacesAttrTableSize = reader.ReadUInt32();
				nEdgeVisibleArraySize = reader.ReadUInt32(); // n/a
				nOsnapPointsArraySize = reader.ReadUInt32(); // n/a
				nCurves = reader.ReadUInt32();
				nCurvesSize = reader.ReadUInt32();
				nCurvesAttrTableSize = reader.ReadUInt32();
				nMeshSize = reader.ReadUInt32();

				CheckForWrongData();
			}

			//----------------------------------------------------------------------------
			public void WriteToStream(BinaryWriter writer)
			{
				// Writing validates the same way, so the reader's checks also guard saved files.
				CheckForWrongData();

				writer.Write(nMaterials);
				writer.Write(nVertices);
				writer.Write(nVertIndex);
				writer.Write(nFacesAttrTableSize);
				writer.Write(nEdgeVisibleArraySize);	// n/a
				writer.Write(nOsnapPointsArraySize);	// n/a
				writer.Write(nCurves);
				writer.Write(nCurvesSize);
				writer.Write(nCurvesAttrTableSize);
				writer.Write(nMeshSize);
			}

			//----------------------------------------------------------------------------
			public void CheckForWrongData()
			{
				// Sanity limits: at most 16000 materials and 999000 curves, curve bytes below the
				// total size, no index without vertices, and 12 bytes per vertex and 2 per index
				// must fit in the total. Example: a total of 1000 allows at most 83 vertices.
				if (nMaterials > 16000)
					throw new Exception(@"Unsupported materials count: " + nMaterials);
				if (nCurves > 999000)
					throw new Exception(@"Unsupported curves count: " + nCurves);
				// With both values at 0 this also throws, so a header with nMeshSize 0 never
				// passes.
				if (nCurvesSize >= nMeshSize)
					throw new Exception(@"Wrong mesh data! Curves size: " + nCurvesSize);

				if (nVertIndex > 0 && nVertices == 0)
					throw new Exception(@"Wrong mesh data! There is no m_vertices.");

				// The products are taken in ulong so a huge count cannot wrap below the limit.
				if (((ulong)nVertices * 12) > nMeshSize)
					throw new Exception(@"Wrong mesh data! Number of m_vertices: " + nVertices);
				if (((ulong)nVertIndex * 2) > nMeshSize)
					throw new Exception(@"Wrong mesh data! Number of faces: " + nVertIndex);
			}
		};

		//----------------------------------------------------------------------------
		internal class CS3DHeader20
		{
			//----------------------------------------------------------------------------
			public const int SIZE = 52;

			/// <summary>
			/// The 52-byte 2.0 header is thirteen uints. The mesh size stays tenth and the three
			/// isoline fields follow it, so the first ten keep the 1.5 positions.
			/// </summary>
			public uint nMaterials;
			public uint nVertices;
			public uint nVertIndex;
			public uint nFacesAttrTableSize;
			public uint nEdgeVisibleArraySize;	// n/a
			public uint nOsnapPointsArraySize;	// n/a
			public uint nCurvesGraphics;
			public uint nCurvesGraphicsSize;
			public uint nCurvesGraphicsAttrTableSize;
			public uint nMeshSize;
			/// <summary>
			/// Isoline count, byte size and attribute table size, read right after the graphic
			/// curves.
			/// </summary>
			public uint nCurvesIsolines;
			public uint nCurvesIsolinesSize;
			public uint nCurvesIsolinesAttrTableSize;

			//----------------------------------------------------------------------------
			public CS3DHeader20()
			{
			}

			//----------------------------------------------------------------------------
			public CS3DHeader20(BinaryReader reader)
			{
				// Same field order as WriteToStream; validation runs right after reading.
				nMaterials = reader.ReadUInt32();
				nVertices = reader.ReadUInt32();
				nVertIndex = reader.ReadUInt32();
				nFacesAttrTableSize = reader.ReadUInt32();
				nEdgeVisibleArraySize = reader.ReadUInt32(); // n/a
				nOsnapPointsArraySize = reader.ReadUInt32(); // n/a
				nCurvesGraphics = reader.ReadUInt32();
				nCurvesGraphicsSize = reader.ReadUInt32();
				nCurvesGraphicsAttrTableSize = reader.ReadUInt32();
				nMeshSize = reader.ReadUInt32();
				nCurvesIsolines = reader.ReadUInt32();
				nCurvesIsolinesSize = reader.ReadUInt32();
				nCurvesIsolinesAttrTableSize = reader.ReadUInt32();

				CheckForWrongData();
			}

			//----------------------------------------------------------------------------
			public void WriteToStream(BinaryWriter writer)
			{
				CheckForWrongData();

				writer.Write(nMaterials);
				writer.Write(nVertices);
				writer.Write(nVertIndex);
				writer.Write(nFacesAttrTableSize);
				writer.Write(nEdgeVisibleArraySize);	// n/a
				writer.Write(nOsnapPointsArraySize);	// n/a
				writer.Write(nCurvesGraphics);
				writer.Write(nCurvesGraphicsSize);
				writer.Write(nCurvesGraphicsAttrTableSize);
				writer.Write(nMeshSize);
				writer.Write(nCurvesIsolines);
				writer.Write(nCurvesIsolinesSize);
				writer.Write(nCurvesIsolinesAttrTableSize);
			}

			//----------------------------------------------------------------------------
			public void CheckForWrongData()
			{
				// Same limits as the 1.5 header, with the curve checks applied to graphic curves
				// and isolines separately.
				if (nMaterials > 16000)
					throw new Exception(@"Unsupported materials count: " + nMaterials);

				if (nCurvesGraphics > 999000)
					throw new Exception(@"Unsupported curves count: " + nCurvesGraphics);
				if (nCurvesGraphicsSize >= nMeshSize)
					throw new Exception(@"Wrong mesh data! Curves size: " + nCurvesGraphicsSize);

				if (nCurvesIsolines > 999000)
					throw new Exception(@"Unsupported Isolines count: " + nCurvesIsolines);
				if (nCurvesIsolinesSize >= nMeshSize)
					throw new Exception(@"Wrong mesh data! Isolines size: " + nCurvesIsolinesSize);

				if (nVertIndex > 0 && nVertices == 0)
					throw new Exception(@"Wrong mesh data! There is no m_vertices.");

				if (((ulong)nVertices * 12) > nMeshSize)
					throw new Exception(@"Wrong mesh data! Number of m_vertices: " + nVertices);
				if (((ulong)nVertIndex * 2) > nMeshSize)
					throw new Exception(@"Wrong mesh data! Number of faces: " + nVertIndex);
			}
		};

		//----------------------------------------------------------------------------
		internal class CS3DHeader14
		{
			//----------------------------------------------------------------------------
			public const int SIZE = 44;

			/// <summary>
			/// The 44-byte header for versions 1.3 to 1.48 is five uints, four one-byte flags, then
			/// five more uints.
			/// </summary>
			public uint nMaterials;
			public uint nVertices;
			public uint nVertIndex;
			public uint nCurves;
			public uint nSize;
			/// <summary>
			/// Defaults apply to headers built without reading. The pre-1.3 path sets only
			/// bHasNormals and bHasIndex, so bHasMaterialArrays stays true and per-face materials
			/// are read.
			/// </summary>
			public bool bHasNormals = true;
			public bool bHasIndex = true;
			public bool bHasMaterialArrays = true;
			public bool bHasVertexReductionMap;
			public uint nVerticesReduced;
			public uint nFacesAttrTableSize;
			public uint nCurvesAttrTableSize;
			public uint nCurvesSize;
			public uint nReductionInitVerticesCount; // текущее число вершин

			//----------------------------------------------------------------------------
			public CS3DHeader14()
			{
			}

			//----------------------------------------------------------------------------
			public CS3DHeader14(BinaryReader reader)
			{
				// Field order must match WriteToStream; each bool takes one byte.
				nMaterials = reader.ReadUInt32();
				nVertices = reader.ReadUInt32();
				nVertIndex = reader.ReadUInt32();
				nCurves = reader.ReadUInt32();
				nSize = reader.ReadUInt32();

				// The four flags are read one byte each, in the same order WriteToStream writes
				// them.
				bHasNormals = reader.ReadBoolean();
				bHasIndex = reader.ReadBoolean();
				bHasMaterialArrays = reader.ReadBoolean();
				bHasVertexReductionMap = reader.ReadBoolean();
				nVerticesReduced = reader.ReadUInt32();

				nFacesAttrTableSize = reader.ReadUInt32();
				nCurvesAttrTableSize = reader.ReadUInt32();
				nCurvesSize = reader.ReadUInt32();
				nReductionInitVerticesCount = reader.ReadUInt32();

				CheckForWrongData();
			}

			//----------------------------------------------------------------------------
			public void WriteToStream(BinaryWriter writer)
			{
				CheckForWrongData();

				writer.Write(nMaterials);
				writer.Write(nVertices);
				writer.Write(nVertIndex);
				writer.Write(nCurves);
				writer.Write(nSize);

				writer.Write(bHasNormals);
				writer.Write(bHasIndex);
				writer.Write(bHasMaterialArrays);
				writer.Write(bHasVertexReductionMap);
				writer.Write(nVerticesReduced);

				writer.Write(nFacesAttrTableSize);
				writer.Write(nCurvesAttrTableSize);
				writer.Write(nCurvesSize);
				writer.Write(nReductionInitVerticesCount);
			}

			//----------------------------------------------------------------------------
			public void CheckForWrongData()
			{
				// The old limit is 1600 materials, and nSize plays the role of the newer total
				// mesh size.
				if (nMaterials > 1600)
					throw new Exception(@"Unsupported materials count: " + nMaterials);
				if (nCurves > 999000)
					throw new Exception(@"Unsupported curves count: " + nCurves);
				if (nCurvesSize >= nSize)
					throw new Exception(@"Wrong mesh data! Curves size: " + nCurvesSize);

				// When an index is declared, vertices without any index entries are rejected.
				if (bHasIndex && nVertIndex == 0 && nVertices > 0)
					throw new Exception(@"Wrong mesh data! There is no vertex m_index.");

				if (nVertIndex > 0 && nVertices == 0)
					throw new Exception(@"Wrong mesh data! There is no m_vertices.");

				if (((ulong)nVertices * 12) > nSize)
					throw new Exception(@"Wrong mesh data! Number of m_vertices: " + nVertices);
				// Old indices are 32-bit, so the fit check uses 4 bytes per index entry.
				if (bHasIndex && ((ulong)nVertIndex * 4) > nSize)
					throw new Exception(@"Wrong mesh data! Number of faces: " + nVertIndex);
			}
		};
	};
}
