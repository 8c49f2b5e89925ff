/*
 * Builds a progressive mesh by repeated edge collapse. MakeProgressiveMesh first welds vertices
 * whose positions compare equal within a 1e-6 tolerance and remaps triangle indices onto them.
 * ProgressiveMesh then fills the instance's vertices and triangles lists with a linked graph of
 * Vertex and Triangle objects, which register themselves on construction and unregister in
 * Dispose. Each vertex stores its cheapest collapse target and cost; the loop removes the cheapest
 * vertex, gives it the last free position, records where it collapses and refreshes its former
 * neighbors' costs. The resulting permutation reorders vertices and indices so that Map can follow
 * reductionMap from any vertex down to one kept at a lower detail level.
 */
using System;
using System.Collections.Generic;

namespace ModelStudio.Graphics3D
{
    /// <summary>
    /// Упрощение представления триангулированной сетки
    /// </summary>
    public class MeshProcessor
    {
        /// <summary>
        /// Orders vertices by objdist ascending, with null sorting before any vertex.
        /// </summary>
        protected static int ComapreVerticesByCost(Vertex x, Vertex y)
        {
            if (x == null)
            {
                if (y != null)
                    return (-1);
                else
                    return 0;
            }
            else
            {
                if (y == null)
                    return 1;
                else
                {
                    if (x.objdist == y.objdist)
                        return 0;
                    else
                    {
                        if (x.objdist > y.objdist)
                            return 1;
                        else
                            return -1;
                    }
                }
            }
        }

        #region старый алгоритм
        /// <summary>
        /// Follows reduction links until the index falls below mx, the number of vertices kept:
        /// with map[5]=2 and mx=3, index 5 resolves to 2. Links built by ProgressiveMesh always
        /// point to a lower position, so the walk ends.
        /// </summary>
        static public int Map(System.Collections.Generic.List<int> map, int a, int mx)
        {			
			// if we have not even started, return 0
			if(mx<=0)
				return 0;
			while (a >= mx)
				a = map[a];
			return a;
		}

		/// <summary>
		/// Same walk over an array such as the reductionMap returned by MakeProgressiveMesh.
		/// </summary>
		static public int Map(int[] map, int a, int maxVertices)
		{
			// if we have not even started, return 0
			if(maxVertices<=0)
				return 0;
			while (a >= maxVertices)
				a = map[a];
			return a;
        }
        #endregion
        /// <summary>
        /// Live graph shared with Vertex and Triangle: their constructors add to these lists and
        /// their Dispose removes from them.
        /// </summary>
        protected List<Vertex> vertices;
        protected List<Triangle> triangles;

        /// <summary>
        /// Orders welding candidates by position through CompareTo with a 1e-06f tolerance; entries
        /// it reports equal are merged into one vertex.
        /// </summary>
        class UniquePositionsComaparer : IComparer<CSMesh.CSVertexIndex> 
        {
            #region IComparer<CSMesh.CSVertexIndex> Members

            public int Compare(CSMesh.CSVertexIndex x, CSMesh.CSVertexIndex y)
            {
               return x.vertex.Position.CompareTo(y.vertex.Position, 1e-06f);
            }

            #endregion
        }
        /// <summary>
        /// Прогрессивная сквозная индексация.
        /// Каждую последовательно идущую вершину можно получить из текущей с помощью reductionMap
        /// </summary>
        /// <param name="vertices"></param>
        /// <param name="triangles"></param>
        /// <param name="verticesNew"></param>
        /// <param name="trianglesNew"></param>
        /// <param name="reductionMap"></param>
        public void MakeProgressiveMesh(List<CSVertexCompressed> vertices, List<int> triangles,out List<CSVertexCompressed> verticesNew,out int[] trianglesNew,out int[] reductionMap)
        {
             verticesNew = null;
             trianglesNew = null;
             reductionMap = null;
            // Empty input throws before anything is built, leaving all out values null.
            if (vertices.Count == 0 || triangles.Count == 0)
                throw new ArgumentException("Нет данных для создания прогрессивной сетки");
            List<CSVertexCompressed> verticesUnique = new List<CSVertexCompressed>(vertices.Count);
            int[] mapIdx;

            List<CSMesh.CSVertexIndex> arrVertToMesh = new List<CSMesh.CSVertexIndex>(vertices.Count);
            UniquePositionsComaparer comp = new UniquePositionsComaparer();
            // Maps each source vertex index to its welded index; e.g. if vertices 0 and 3 share a
            // position, both map to 0.
            int[] mapTrianglesSrc = new int[vertices.Count];
            for (int i = 0; i < vertices.Count; i++)
            {
                CSMesh.CSVertexIndex vToMesh = new CSMesh.CSVertexIndex();
                vToMesh.vertex = vertices[i];
                // arrVertToMesh stays sorted: a miss returns the bitwise complement of the
                // insertion point, which the Insert below uses.
                int index = arrVertToMesh.BinarySearch(vToMesh, comp);
                if (index >= 0)
                    mapTrianglesSrc[i] = arrVertToMesh[index].nMeshIdx;// позиция в общем списке вершин
                else
                {
                    arrVertToMesh.Insert(~index, vToMesh);
                    vToMesh.nMeshIdx = verticesUnique.Count;
                    verticesUnique.Add(vToMesh.vertex);
                    mapTrianglesSrc[i] = vToMesh.nMeshIdx;
                }
            }
            // создание треугольников, привязанных к уникальным вершинам
            trianglesNew = new int[triangles.Count];										
            for (int i = 0; i < triangles.Count; i ++)
            {
                // Triples now refer to welded vertices, so a triangle can repeat an index;
                // AddFaces drops such triangles.
                trianglesNew[i] = mapTrianglesSrc[triangles[i]];
            }
            // verticesNew is the same list that is reordered in place below.
            verticesNew = verticesUnique;
            ProgressiveMesh(verticesUnique, trianglesNew, out mapIdx, out reductionMap);

            if (mapIdx.Length != verticesUnique.Count || reductionMap.Length != verticesUnique.Count)
                throw new Exception("Ошибка создания прогрессивной сетки");
            // The snapshot is needed because scattering in place would overwrite entries not yet
            // moved; vertex i goes to position mapIdx[i].
            CSVertexCompressed[] verticesUniqueDest = verticesUnique.ToArray();//без вложенных списков
            for(int i=0; i < verticesUniqueDest.Length; i++)
            {
                verticesUnique[mapIdx[i]] = verticesUniqueDest[i];
            }
            // Indices follow their vertices to the new positions so each triangle keeps the same
            // points.
            for (int i = 0; i < trianglesNew.Length; i++)
                trianglesNew[i] = mapIdx[trianglesNew[i]];
            if (verticesNew == null || trianglesNew == null || reductionMap == null || reductionMap.Length != verticesNew.Count)
                throw new Exception("ошибка создания прогрессивной сетки");
        }
        /// <summary>
        /// Expects an instance with empty lists: AddFaces looks vertices up by list position, which
        /// equals the id only when AddVertices starts from an empty list.
        /// </summary>
        protected void ProgressiveMesh(List<CSVertexCompressed> vert, int[] tri, out int[] permutation, out int[] reductionMap)
        {
            AddVertices(vert);
            AddFaces(tri);
            ComputeAllEdgeCollapseCosts();
            permutation = new int[vertices.Count]; // используется для установки порядка
            reductionMap = new int[vertices.Count];
            // создадим массивы permutation и reductionMap
            for (int i = 0; i < vertices.Count; i++)
            {
                permutation[i] = -1;
                reductionMap[i] = -1;
            }
            // Collapse disposes the chosen vertex and removes it from vertices, so Count drops by
            // one per pass and positions are handed out from the end.
            while (vertices.Count > 0)
            {
                Vertex mn = MinimumCostEdge(); // ищем c минимальной ценой
                permutation[mn.id] = vertices.Count - 1; // присваваем позицию вершине, начиная с конца
                // reductionMap is indexed by position but for now holds the target's original id,
                // or -1 when there is no target.
                reductionMap[vertices.Count - 1] = mn.collapse != null ? mn.collapse.id : -1; // эта вершина уединения в вершине с тем же индексом
                Collapse(mn, mn.collapse); // скопируем и удалим пары

            }
            // Converts target ids into positions; a target is still alive when its source goes, so
            // it collapses later and gets a lower position, and -1 becomes 0. Example with 4
            // vertices: id 2 collapsing first into id 0 gets position 3 and reductionMap[3]=0; if
            // id 0 later gets position 1, reductionMap[3] becomes 1.
            for (int i = 0; i < reductionMap.Length; i++)// обеспечиваем потеряные уголки
                reductionMap[i] = reductionMap[i] == -1 ? 0 : permutation[reductionMap[i]]; // так как мы имеем перемещения, перераспределим этим
        }


        void AddVertices(List<CSVertexCompressed> vert)
        {
            for (int i = 0; i < vert.Count; i++)
                new Vertex(new Vector(vert[i].ptPosition.x, vert[i].ptPosition.y, vert[i].ptPosition.z), i, this);
        }

        void AddFaces(int[] tri)
        {
            // Triangles repeating an index are skipped; indices left over beyond a multiple of
            // three are ignored.
            for (int i = 0; i < tri.Length / 3; i++)
            {
                if (tri[i * 3] != tri[i * 3 + 1] && tri[i * 3 + 1] != tri[i * 3 + 2] && tri[i * 3 + 2] != tri[i * 3])
                    new Triangle(vertices[tri[i * 3]], vertices[tri[i * 3 + 1]], vertices[tri[i * 3 + 2]], this);
            }
        }



        /// <summary>
        /// Cost of moving u onto v: edge length times curvature, where curvature is the largest,
        /// over u's faces, of each face's smallest (1-cos)/2 against the faces on the edge. Equal
        /// normals give 0, so flat areas cost 0 whatever the length; opposite normals give 1.
        /// </summary>
        float ComputeEdgeCollapseCost(Vertex u, Vertex v)
        {
            // если мы свернем в v, что цена вершины?

            // ищем расстояние между вершинами
            int i;
            float edgelength = (v.position - u.position).Length;

            // Находим фейс нормальных сравнений
            // Уменьшаем множество из-за фейса v
            float curvature = 0;
            // sides are the faces holding both endpoints, which vanish when the edge collapses.
            List<Triangle> sides = new List<Triangle>();
            for (i = 0; i < u.face.Count; i++)
            {
                if (u.face[i].HasVertex(v))
                    sides.Add(u.face[i]);
            }
            for (i = 0; i < u.face.Count; i++)
            {
                // If no face holds the edge, mincurv stays 1 and the cost is the plain edge
                // length, provided u has faces.
                float mincurv = 1; // минимальные неровности в фейсе

                // проверяем его на каждый фейс sides
                for (int j = 0; j < sides.Count; j++)
                {
                    // используем точечное произведение, для получения косинуса нормалей
                    // удаляем кривизну
                    float dotprod = u.face[i].normal ^ sides[j].normal; // косинус y
                    mincurv = Math.Min(mincurv, (1 - dotprod) / 2.0f);
                }
                curvature = Math.Max(curvature, mincurv);
            }
            // отношение к длине и кривизне
            return edgelength * curvature;

        }

        // считает ценовое отношение к краю
        // которое мы получили бы, если бы мы разорвали frnt вершину
        void ComputeEdgeCostAtVertex(Vertex v)
        {			
			// A vertex with no neighbors gets cost -0.01, below any real cost, which is never
			// negative, so MinimumCostEdge removes isolated vertices first, with no target.
			if(v.neighbor.Count==0)
			{
				// линии от этой вершины не берется
				// потому что соседи нашей вершины
				v.collapse = null;
				v.objdist = -0.01f;
				return;
			}
            // Sentinel start; the strict less-than keeps the first neighbor on ties, and collapse
            // stays null if no cost falls below 1000000.
            v.objdist = 1000000;
            v.collapse = null;
            // ищем отдаленные углы
            for (int i = 0; i < v.neighbor.Count; i++)
            {
                float dist;
                dist = ComputeEdgeCollapseCost(v, v.neighbor[i]);
                if (dist < v.objdist)
                {
                    v.collapse = v.neighbor[i]; // разомкнем большой угол
                    v.objdist = dist; // запишем расстояние
                }
            }
        }

        // подсчитет все ценовые вершины
        void ComputeAllEdgeCollapseCosts()
        {
            for (int i = 0; i < vertices.Count; i++)
            {
                // будем считать ценовое отношение вершин
                ComputeEdgeCostAtVertex(vertices[i]);
            }
        }

        // отсоединяем узел u или v
        // удаляем u, обновляем v, все прикрепленные фейсы
        void Collapse(Vertex u, Vertex v)
        {
            // Without a target the vertex is only unlinked and removed.
            if (v == null)
            {
                u.Dispose();
                return;
            }
            int i;
            // перебираем все соседние фейсы окружения
            List<Vertex> tmp = new List<Vertex>();
            // Neighbors are copied first because u.Dispose empties u.neighbor, yet their costs
            // must be refreshed afterwards.
            for (i = 0; i < u.neighbor.Count; i++)
            {
                tmp.Add(u.neighbor[i]);
            }			
			// Faces on the edge u-v would become degenerate, so they are deleted; both loops run
			// backwards because Dispose and ReplaceVertex remove entries from u.face.
			for(i=u.face.Count-1;i>=0;i--)
			{
                if(u.face[i].HasVertex(v))
					u.face[i].Dispose();
			}
			// The remaining faces move from u to v before u is unlinked.
			for (i = u.face.Count-1; i >= 0; i--)
				u.face[i].ReplaceVertex(u,v);
			u.Dispose();
            for (i = 0; i < tmp.Count; i++)
            {
                // Costs are refreshed only for u's former neighbors, v included.
                ComputeEdgeCostAtVertex(tmp[i]);
            }
        }



        /// <summary>
        /// Linear scan; on ties the earlier vertex in the list wins.
        /// </summary>
        Vertex MinimumCostEdge()
        {
            // ищем вершину с самым маленькими "ценовыми" вершинами
            Vertex mn = vertices[0];
            for (int i = 0; i < vertices.Count; i++)
            {
                if (vertices[i].objdist < mn.objdist)
                {
                    mn = vertices[i];
                }
            }
            return mn;
        }

        public MeshProcessor()
        {
            vertices = new List<Vertex>();
            triangles = new List<Triangle>();
        }
        // видсоединяет вершину от окружающих фейсов и соседей


        protected class Vertex : IDisposable
        {
            public Vector position; // позиция
            /// <summary>
            /// Index in the input list, kept after removals; permutation and reductionMap are
            /// indexed by it.
            /// </summary>
            public int id; // индекс в выложенном списке
            public List<Vertex> neighbor; // окружающие вершины
            public List<Triangle> face; // окружение фейсов
            /// <summary>
            /// Current cheapest collapse cost, set by ComputeEdgeCostAtVertex.
            /// </summary>
            public float objdist; // ошибка отношений этой вершины
            /// <summary>
            /// The neighbor that objdist refers to, or null.
            /// </summary>
            public Vertex collapse;  // недоступные вершины
            MeshProcessor owner;
            public Vertex(Vector v, int _id, MeshProcessor owner)
            {
                face = new List<Triangle>();
                neighbor = new List<Vertex>();
                this.owner = owner;
                position = v;
                id = _id;
                // List position equals id only when vertices are added to an empty list in id
                // order.
                owner.vertices.Add(this);
            }

            #region IDisposable Members

            /// <summary>
            /// Unlinks neighbors in both directions but leaves face lists alone; Collapse has
            /// already deleted or moved u's faces.
            /// </summary>
            public void Dispose()
            {
                while (neighbor.Count > 0)
                {
                    neighbor[0].neighbor.Remove(this);
                    this.neighbor.Remove(neighbor[0]);
                }
                // Removing the last element skips the search that Remove performs.
                if (owner.vertices[owner.vertices.Count - 1] == this)
                {
                    owner.vertices.RemoveAt(owner.vertices.Count - 1);
                }
                else
                {
                    owner.vertices.Remove(this);
                }
            }

            #endregion
            // оставляем на местах соседние вершины
            public void RemoveIfNonNeighbor(Vertex n)
            {
                // удаляем n из соседнего списка, если n селекционирует ту же вершину
                if (!neighbor.Contains(n))
                {
                    return;
                }
                // n stays a neighbor while any face of this vertex still contains it.
                for (int i = 0; i < face.Count; i++)
                {
                    if (face[i].HasVertex(n))
                        return;
                }
                neighbor.Remove(n);
            }

        }

        protected class Triangle : IDisposable
        {
            Vertex[] vertex = new Vertex[3];
            public Vector normal;
            MeshProcessor owner;



            public Triangle(Vertex v0, Vertex v1, Vertex v2, MeshProcessor owner)
            {
                this.owner = owner;
                vertex[0] = v0;
                vertex[1] = v1;
                vertex[2] = v2;
                ComputeNormal();
                owner.triangles.Add(this);
                // Adds the face to each corner's face list and links every pair of corners both
                // ways, skipping existing links.
                for (int i = 0; i < 3; i++)
                {
                    vertex[i].face.Add(this);
                    for (int j = 0; j < 3; j++)
                    {
                        if (i != j && !vertex[i].neighbor.Contains(vertex[j]))
                        {
                            vertex[i].neighbor.Add(vertex[j]);
                        }
                    }
                }
            }

            void ComputeNormal()
            {
                Vector v0 = vertex[0].position;
                Vector v1 = vertex[1].position;
                Vector v2 = vertex[2].position;
                // Vector * Vector is the cross product, so the normal follows the winding v0, v1,
                // v2; a zero-area triangle keeps the zero vector.
                normal = (v1 - v0) * (v2 - v1);
                if (normal.Length == 0)
                    return;
                normal.Normalize();
            }


            // возвращаем vertex з з vnew
            // руководите удаленным фейсом
            public void ReplaceVertex(Vertex vold, Vertex vnew)
            {
                // vold must be a corner: any other vertex falls to the last branch and replaces
                // corner 2.
                if (vold == vertex[0])
                {
                    vertex[0] = vnew;
                }
                else if (vold == vertex[1])
                {
                    vertex[1] = vnew;
                }
                else
                {
                    vertex[2] = vnew;
                }
                vold.face.Remove(this);
                vnew.face.Add(this);
                // это было изменение, нам нужно сохранить совпадение этого
                // соседнего фейса

                for (int i = 0; i < 3; i++)
                {
                    //удаляем не присоединенные связи в vold
                    vold.RemoveIfNonNeighbor(vertex[i]);
                    // Links between vold and the corners are dropped unless another face of vold
                    // still uses them; the next loop then links vnew with the other corners.
                    vertex[i].RemoveIfNonNeighbor(vold);
                }
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        if (i != j && !vertex[i].neighbor.Contains(vertex[j]))
                        {
                            vertex[i].neighbor.Add(vertex[j]);
                        }
                    }
                }
                // пересчитываем норму треугольника.
                ComputeNormal();
            }

            public bool HasVertex(Vertex v)
            {
                return (v == vertex[0] || v == vertex[1] || v == vertex[2]);
            }


            #region IDisposable Members // удаляем фейс

            /// <summary>
            /// The face leaves its corners' face lists before pruning, so RemoveIfNonNeighbor no
            /// longer counts it; each edge link then survives only if another face still shares it.
            /// </summary>
            public void Dispose()
            {
                this.owner.triangles.Remove(this);				
				for(int i=0; i < 3; i++)
				{
					if(vertex[i]!=null)
					    vertex[i].face.Remove(this);
				}
				for(int i=0; i<3; i++)
				{
					int i2=(i+1)%3;
                    if (vertex[i] != null && vertex[i2]!=null)
                    {
                        vertex[i].RemoveIfNonNeighbor(vertex[i2]);
                        vertex[i2].RemoveIfNonNeighbor(vertex[i]);
                    }
				}
            }

            #endregion
        }

        /// <summary>
        /// 3D float vector: ^ is the dot product and Vector * Vector the cross product.
        /// </summary>
        protected struct Vector // координируем вершины в не модификаторе
        {
            float x, y, z;
            public Vector(float x, float y, float z)
            {
                this.x = x;
                this.y = y;
                this.z = z;
            }
            static public Vector operator +(Vector v1, Vector v2)
            {
                return new Vector(v1.x + v2.x, v1.y + v2.y, v1.z + v2.z);
            }
            static public Vector operator -(Vector v1, Vector v2)
            {
                return new Vector(v1.x - v2.x, v1.y - v2.y, v1.z - v2.z);
            }
            static public Vector operator -(Vector v)
            {
                return new Vector(-v.x, -v.y, -v.z);
            }
            static public Vector operator *(Vector v1, float s)
            {
                return new Vector(v1.x * s, v1.y * s, v1.z * s);
            }
            static public Vector operator *(float s, Vector v1)
            {
                return new Vector(v1.x * s, v1.y * s, v1.z * s);
            }
            static public Vector operator /(Vector v1, float s)
            {
                return v1 * (1.0f / s);
            }
            static public float operator ^(Vector v1, Vector v2)
            { // точка продукта
                return v1.x * v2.x + v1.y * v2.y + v1.z * v2.z;
            }
            static public Vector operator *(Vector v1, Vector v2)
            {
                return new Vector(v1.y * v2.z - v1.z * v2.y, v1.z * v2.x - v1.x * v2.z, v1.x * v2.y - v1.y * v2.x);
            }
            public float Length
            { // длина - сокращение |v| 
                get { return (float)Math.Sqrt(x * x + y * y + z * z); }
            }

            /// <summary>
            /// Normalizes in place and returns a copy; a zero vector is returned unchanged,
            /// avoiding division by zero.
            /// </summary>
            public Vector Normalize()
            { // приводим к нормали
                float length = this.Length;
                if (length == 0)
                    return this;
                x /= length;
                y /= length;
                z /= length;
                return this;
            }

        }
        // табличные треугольники
       class tridata
        {
            public int[] v = new int[3];
        }
    }
}
