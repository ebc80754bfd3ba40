/*
 * Builds a Voronoi mesh from a point set: jitters the input positions, takes their Delaunay
 * triangulation, then walks every cell's adjacency. A face shared by two cells becomes one
 * deduplicated edge, recorded on each face vertex along with both cells' circumcenters. An open
 * hull face gets a perimeter ray from the cell's circumcenter, stretched outward by a radius
 * derived from the padded bounding box. The non-generic VoronoiMesh class only supplies overloads
 * that fill in default cell and edge types or a zero jitter array, then forward to the generic
 * Create. The input vertices are changed in place: their Position arrays shift, and their Edges,
 * Neighbors, VoronoiVertecies and PerimeterEdges collections grow.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorneBex.ConvexHull
{
	public static class VoronoiMesh
	{
		/// <summary>
		/// The dimension comes from the first point, so empty data throws from First(); the
		/// all-zero array of that length means no jitter.
		/// </summary>
		public static VoronoiMesh<TVertex, TCell, TEdge>
			Create<TVertex, TCell, TEdge>
			(IEnumerable<TVertex> data)
			where TVertex : IVertex
			where TCell : TriangulationCell<TVertex, TCell>, new()
			where TEdge : VoronoiEdge<TVertex, TCell>, new()
		{
			var dim = data.First().Position.Length;
			return VoronoiMesh<TVertex, TCell, TEdge>.Create(data, new double[dim]);
		}

		public static VoronoiMesh<TVertex, DefaultTriangulationCell<TVertex>, VoronoiEdge<TVertex, DefaultTriangulationCell<TVertex>>>
			Create<TVertex>
			(IEnumerable<TVertex> data, double[] jitter)
			where TVertex : IVertex
		{
			return VoronoiMesh<TVertex, DefaultTriangulationCell<TVertex>, VoronoiEdge<TVertex, DefaultTriangulationCell<TVertex>>>.Create(data, jitter);
		}

		public static VoronoiMesh<DefaultVertex, DefaultTriangulationCell<DefaultVertex>, VoronoiEdge<DefaultVertex, DefaultTriangulationCell<DefaultVertex>>>
			Create
			(IEnumerable<double[]> data)
		{

			// Each coordinate array is copied, so jittering moves the copies and not the caller's
			// arrays.
			var defaultVerticies = data.Select(p => new DefaultVertex() { Position = p.ToArray() });


			// Select is lazy, so this First() builds a throwaway vertex; Create materializes its
			// own set of vertices.
			var dim = defaultVerticies.First().Position.Length;
			return VoronoiMesh<DefaultVertex, DefaultTriangulationCell<DefaultVertex>, VoronoiEdge<DefaultVertex, DefaultTriangulationCell<DefaultVertex>>>.Create(defaultVerticies, new double[dim]);
		}

		public static VoronoiMesh<TVertex, TCell, VoronoiEdge<TVertex, TCell>>
			Create<TVertex, TCell>
			(IEnumerable<TVertex> data)
			where TVertex : IVertex
			where TCell : TriangulationCell<TVertex, TCell>, new()
		{
			var dim = data.First().Position.Length;
			return VoronoiMesh<TVertex, TCell, VoronoiEdge<TVertex, TCell>>.Create(data, new double[dim]);
		}

		public static VoronoiMesh<TVertex, TCell, VoronoiEdge<TVertex, TCell>>
			Create<TVertex, TCell>
			(IEnumerable<TVertex> data, double[] jitter)
			where TVertex : IVertex
			where TCell : TriangulationCell<TVertex, TCell>, new()
		{
			var dim = data.First().Position.Length;
			return VoronoiMesh<TVertex, TCell, VoronoiEdge<TVertex, TCell>>.Create(data, jitter);
		}
	}


	public class VoronoiMesh<TVertex, TCell, TEdge>
		where TVertex : IVertex
		where TCell : TriangulationCell<TVertex, TCell>, new()
		where TEdge : VoronoiEdge<TVertex, TCell>, new()
	{

		public Dictionary<String, TVertex> Verticies { get; private set; }
		public IEnumerable<TCell> Triangles { get; private set; }
		public IEnumerable<TEdge> Edges { get; private set; }

		/// <summary>
		/// Create a Voronoi Mesh
		/// </summary>
		/// <param name="data">The data points that will serve as cell centers in the voronoi mesh</param>
		/// <param name="jitter">An array containing the amount of jitter in each dimension to apply</param>
		/// <returns>A Voronoi mesh constructed from the input</returns>
		public static VoronoiMesh<TVertex, TCell, TEdge> Create(IEnumerable<TVertex> data, double[] jitter)
		{
			// Only data is checked; jitter must have at least as many entries as there are
			// dimensions, or the jitter loop indexes past its end.
			if (data == null)
			{
				throw new ArgumentNullException("data", "data can't be null");
			}

			// Data is enumerated several times below, so it is materialized to make each pass see
			// the same jittered vertex objects.
			if (!(data is IList<TVertex>))
			{
				data = data.ToArray();
			}

			// define searching bounds
			var max = new double[data.First().Position.Length];
			var min = new double[data.First().Position.Length];
			for (int i = 0; i < max.Length; ++i)
			{
				// Reversed seeds let the first point set both bounds.
				max[i] = double.MinValue;
				min[i] = double.MaxValue;
			}

			var jd = new double[jitter.Length];
			for (int i = 0; i < jitter.Length; ++i)
			{
				// jd is the full jitter width, so the offset at the next loop is uniform in
				// [-jitter, jitter); for example, jitter 0.5 gives jd 1.0 and an offset in [-0.5,
				// 0.5).
				jd[i] = jitter[i] + jitter[i];
			}

			// apply jitter to input and update the search bounds
			var rand = new Random();
			foreach (var x in data)
			{
				for (int i = 0; i < max.Length; ++i)
				{
					x.Position[i] += rand.NextDouble() * jd[i] - jitter[i];
					min[i] = Math.Min(x.Position[i], min[i]);
					max[i] = Math.Max(x.Position[i], max[i]);
				}
			}

			// calculate extended radius
			var squareSum = 0.0;
			// Each axis is padded by 1% on both sides, so diff grows to 1.02 times its size; a
			// 0..10 range becomes -0.1..10.1, with diff 10.2.
			var extraSearchRemgeMultiplyer = 0.01;
			for (int i = 0; i < min.Length; ++i)
			{
				var diff = max[i] - min[i];
				min[i] -= diff * extraSearchRemgeMultiplyer;
				max[i] += diff * extraSearchRemgeMultiplyer;
				diff += 2 * diff * extraSearchRemgeMultiplyer;
				squareSum += diff * diff;
			}

			// Half the diagonal of the padded box; a 10 by 10 square gives sqrt(2 × 10.2²) / 2 ≈
			// 7.21.
			var extendedRadius = Math.Sqrt(squareSum) / 2;

			// get the delanuay triangulation of the source verticies
			var cells = DelaunayTriangulation<TVertex, TCell>.Create(data).Cells;

			// get list of the edges
			var edges = new HashSet<TEdge>(new EdgeComparer());
			foreach (var c in cells)
			{
				// get the neighbors in each direction
				for (int i = 0; i < c.Adjacency.Length; ++i)
				{
					var adjacent = c.Adjacency[i];
					if (adjacent != null)
					{
						// found an edge
						TEdge edge;
						// EdgeComparer ignores direction, so when the neighbour later reports the
						// same face this Add fails and the face is skipped.
						if (!edges.Add(edge = new TEdge() { Source = c, Target = adjacent }))
						{
							continue;
						}

						// get the shared verticies
						var sharedVerticies = new List<IVertex>();
						foreach (var v in c.Vertices)
						{
							if (adjacent.Vertices.Contains(v))
							{
								sharedVerticies.Add(v);
							}
						}

						// The two circumcenters are the end points of the Voronoi edge that
						// crosses this shared face.
						var p = new MIPosition(c.CircumcenterPosition);
						var pp = new MIPosition(adjacent.CircumcenterPosition);
						foreach (var s in sharedVerticies)
						{
							var others = sharedVerticies.ToList();
							others.Remove(s);

							s.Edges.Add(edge);
							foreach (var vert in others)
							{
								// Neighbours are matched by LocationKey, so a vertex is not added
								// again under a different object.
								if (!s.Neighbors.Any(neighbor => neighbor.LocationKey == vert.LocationKey))
								{
									s.Neighbors.Add(vert);
								}
							}

							if (!s.VoronoiVertecies.Contains(p))
							{
								s.VoronoiVertecies.Add(p);
							}

							if (!s.VoronoiVertecies.Contains(pp))
							{
								s.VoronoiVertecies.Add(pp);
							}

						}
					}
					else
					{
						// No cell across face i makes it a hull face, made of every vertex except
						// the one at index i.
						var t = c.CircumcenterPosition;
						var others = c.Vertices.Where((_, j) => j != i).ToArray();
						var d = new double[others[0].Position.Length];
						var e = new double[others[0].Position.Length];
						var magn = 0.0;
						for (int j = 0; j < d.Length; ++j)
						{
							var avg = 0.0;
							for (int k = 0; k < others.Length; ++k)
							{
								avg += others[k].Position[j];
							}

							// d runs from the circumcenter to the face's centroid.
							d[j] = avg / others.Length - t[j];
							magn += d[j] * d[j];
						}

						// Only the first two face vertices are passed in, and the product of the
						// two IsLeft results scales d below.
						var isLeft = VoronoiHelpers.IsLeft(others[0].Position, others[1].Position, t) *
							VoronoiHelpers.IsLeft(others[0].Position, others[1].Position, VoronoiHelpers.Center(c));

						// A circumcenter on the open face itself (a right angle opposite it) gives no d:
						// take the face's normal instead, pointing away from the cell's centroid.
						if (magn == 0)
						{
							d[0] = others[1].Position[1] - others[0].Position[1];
							d[1] = others[0].Position[0] - others[1].Position[0];
							magn = d[0] * d[0] + d[1] * d[1];
							isLeft = VoronoiHelpers.IsLeft(others[0].Position, others[1].Position, VoronoiHelpers.Center(c));
						}

						var magnitude = Math.Sqrt(magn);
						var unitNormal = new double[d.Length];
						for (int j = 0; j < d.Length; ++j)
						{
							// e is d normalized and scaled by isLeft; unitNormal actually holds
							// the ray's far point, extendedRadius away from the circumcenter.
							e[j] = isLeft * d[j] / magnitude;
							unitNormal[j] = e[j] * extendedRadius + t[j];
						}

						var outgoingLine = new VoronoiPerimeterEdge<TVertex, TCell>(c, unitNormal);

						var tt = new MIPosition(t);
						var tp = new MIPosition(unitNormal);
						// Each hull-face vertex receives the ray and both of its end points, each
						// added once.
						foreach (var o in others)
						{
							o.PerimeterEdges.Add(outgoingLine);
							if (!o.VoronoiVertecies.Contains(tt))
							{
								o.VoronoiVertecies.Add(tt);
							}

							if (!o.VoronoiVertecies.Contains(tp))
							{
								o.VoronoiVertecies.Add(tp);
							}
						}
					}
				}
			}

			// When vertices share a LocationKey, the first one wins and later ones are dropped.
			var dic = new Dictionary<string, TVertex>();
			foreach (var v in data)
			{
				if (!dic.ContainsKey(v.LocationKey))
				{
					dic.Add(v.LocationKey, v);
				}
			}

			// Edges are copied into a list; Triangles is the triangulation's own cell collection.
			return new VoronoiMesh<TVertex, TCell, TEdge>()
			{
				Verticies = dic,
				Triangles = cells,
				Edges = edges.ToList()
			};
		}

		/// <summary>
		/// created by use of the Create function 
		/// contains the resulting verticies, traingles, and voronoi mesh edges that results from the create functions operations
		/// </summary>
		private VoronoiMesh()
		{

		}

		private class EdgeComparer : IEqualityComparer<TEdge>
		{
			public bool Equals(TEdge x, TEdge y)
			{
				// Compared by reference in either order, so (a, b) and (b, a) count as the same
				// edge.
				return ((object)x.Source == (object)y.Source && (object)x.Target == (object)y.Target) || ((object)x.Source == (object)y.Target && (object)x.Target == (object)y.Source);
			}

			public int GetHashCode(TEdge obj)
			{
				// XOR is symmetric, so swapped pairs hash alike, which matches Equals.
				return obj.Source.GetHashCode() ^ obj.Target.GetHashCode();
			}
		}


	}

}
