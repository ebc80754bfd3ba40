/*
 * Interpolates values at output points by natural-neighbour weighting over Voronoi cells. It
 * builds one Voronoi mesh from the inputs. Then, for each output point, it builds a second mesh
 * from copies of the inputs plus that point. Each neighbour's share is the cell size it loses to
 * the new point, divided by the new point's own cell size. Cell sizes are areas in 2D and volumes
 * in 3D, computed lazily and cached in Weight, with NaN meaning not yet computed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cal.CalIO;


namespace LorneBex.ConvexHull
{
    public static class InterpolateNN
    {
        public static void InterpolateData<TVertex, TCell, TEdge>(IEnumerable<TVertex> inputData, IEnumerable<TVertex> outputData, double[] jitter)
            where TVertex : IVertex
            where TCell : TriangulationCell<TVertex, TCell>, new()
            where TEdge : VoronoiEdge<TVertex, TCell>, new()
        {
            var outputLists = new List<TVertex>();

            foreach(var vertex in inputData)
            {
                // Marks the input vertex's cell size as not yet computed, so CalculcateWeight
                // fills it from the input-only mesh.
                vertex.Weight = Double.NaN;
                // Copies keep the meshes apart, so the inputs keep their original cell sizes once
                // the output point is added.
                var outputItem = (TVertex)vertex.SimpleCopy();
                outputLists.Add(outputItem);

            }


            var inputMesh = VoronoiMesh.Create<TVertex, TCell>(inputData, jitter);



            foreach (var outputVertex in outputData)
            {
                outputLists.Add(outputVertex);
                var outputMesh = VoronoiMesh.Create<TVertex, TCell>(outputLists, jitter);

                // The size of the new point's cell, which is the denominator of every share below.
                CalculcateWeight(outputVertex);

                // Only the length of the value array is taken from here, so every input should
                // carry the same number of values; First throws if inputData is empty.
                var inputItem = inputData.First();

                outputVertex.Values = new double[inputItem.Values.Length];

                var totals = new List<TVertex>();
                double total = 0;
                
                //output verticies will just be pulled in as the input verticies.
                foreach (var inputVertex in outputVertex.Neighbors)
                {
                    // LocationKey maps a neighbour in the new mesh to the same point in the
                    // input-only mesh.
                    var inputVertecies = inputMesh.Verticies[inputVertex.LocationKey];
                    CalculcateWeight(inputVertecies);
                    CalculcateWeight(inputVertex);

                    totals.Add(inputVertecies);

                    // The original cell size minus the reduced one, over the new cell's size. For
                    // example, (10 − 7) / 6 = 0.5.
                    var percentage = (inputVertecies.Weight - inputVertex.Weight) / outputVertex.Weight;
                    total += percentage;

                    // Only positive shares add values, but total sums every share.
                    if (percentage > 0)
                    {
                        for (int i = 0; i < inputVertex.Values.Length; i++)
                        {
                            outputVertex.Values[i] += (inputVertex.Values[i] * percentage);
                        }
                    }
                }


               
                // Normalises so that the shares used sum to one.
                for (int i = 0; i < outputVertex.Values.Length; i++)
                {
                    outputVertex.Values[i] = (outputVertex.Values[i] / total);
                }



                var subTotal = totals.Sum(vert => vert.Weight);
                var neighborsTotal = outputVertex.Neighbors.Sum(vert => vert.Weight);
                var weight = outputVertex.Weight;



                // Takes the output vertex back out and renews the input copies (no mesh lists, weight
                // not yet computed), so the next output point's mesh starts from the input copies alone.
                outputLists.Remove(outputVertex);
                outputLists = outputLists.Select(copy => (TVertex)copy.SimpleCopy()).ToList();
                outputLists.ForEach(copy => copy.Weight = Double.NaN);
            }
        }

        /// <summary>
        /// Double-checked locking, so each vertex's size is computed at most once even under
        /// concurrent calls.
        /// </summary>
        private static void CalculcateWeight(IVertex vertex)
        {

            if(double.IsNaN(vertex.Weight))
                lock (vertex)
                {
                    if (double.IsNaN(vertex.Weight))
                    {
                        // The hull of the vertex's Voronoi vertices is its convex cell.
                        var hull = ConvexHull<DefaultVertex, DefaultConvexFace<DefaultVertex>>.Create(
                            vertex.VoronoiVertecies.Select(vert => new DefaultVertex()
                                                                  {
                                                                      Position = vert.Location
                                                                  }).ToList()
                                                                       );

                        vertex.Weight = 0;
                        // Splits the cell into pieces with the vertex as apex: edges give
                        // triangles in 2D, and faces give tetrahedra in 3D. Summing them gives the
                        // cell's area or volume.
                        foreach (var face in hull.Faces)

                            if (face.Vertices.Count() == 2)
                                vertex.Weight += GetTriangleArea(face.Vertices[0], face.Vertices[1], vertex);
                            else if (face.Vertices.Count() == 3)
                                    vertex.Weight += GetPyramidVolume(face.Vertices[0], face.Vertices[1], face.Vertices[2], vertex);
                    }
                }
        }

        private static double GetTriangleArea(IVertex p1, IVertex p2, IVertex p3)
        {
            // Shoelace formula. For (0,0), (2,0), (0,2): |0·(0−2) + 2·(2−0) + 0·(0−0)| / 2 = 2.
            return Math.Abs((p1.Position[0] * (p2.Position[1] - p3.Position[1]) + p2.Position[0] * (p3.Position[1] - p1.Position[1]) + p3.Position[0] * (p1.Position[1] - p2.Position[1]))/2);
        }
        private static double GetPyramidVolume(IVertex p1, IVertex p2, IVertex p3, IVertex p4)
        {
            Vector3 v1 = new Vector3(p1.Position[0], p1.Position[1], p1.Position[2]);
            Vector3 v2 = new Vector3(p2.Position[0], p2.Position[1], p2.Position[2]);
            Vector3 v3 = new Vector3(p3.Position[0], p3.Position[1], p3.Position[2]);
            Vector3 v4 = new Vector3(p4.Position[0], p4.Position[1], p4.Position[2]);

            var u = v1 - v4;
            var v = v2 - v4;
            var w = v3 - v4;
            var vw = Vector3.Cross(v, w);

            // The scalar triple product over 6. With p4 at the origin and p1, p2, p3 on the unit
            // axes, u·(v×w) = 1, so the volume is 1/6.
            return Math.Abs((double)(Vector3.Dot(u, vw)/6f));
        }
    }
}
