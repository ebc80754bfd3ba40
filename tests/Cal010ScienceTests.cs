using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cal.CalIO;
using CalAppPlatform;
using IxnoVel;
using Valmenex.LorneBex;
using LorneBex.ConvexHull;
using Xunit;

namespace CalTests
{
    public class Cal010ScienceTests
    {
        [Fact]
        public void Chromaticity_and_tristimulus_round_trip()
        {
            // D65 white at Y = 100.
            Formulas.XZ(0.3127, 0.3290, 100, out double X, out double Z);
            Assert.Equal(95.05, X, 2);
            Assert.Equal(108.91, Z, 2);

            Formulas.xyz(X, 100, Z, out double x, out double y, out double z);
            Assert.Equal(0.3127, x, 6);
            Assert.Equal(0.3290, y, 6);
            Assert.Equal(1 - 0.3127 - 0.3290, z, 6);

            // y = 0 has no luminance to spread: no division by zero.
            Formulas.XZ(0.3, 0, 50, out X, out Z);
            Assert.Equal(0, X);
            Assert.Equal(0, Z);
        }

        [Fact]
        public void White_points_made_from_xy_carry_their_Xn_and_Zn()
        {
            Assert.Equal(WhitePoints.D93.x / WhitePoints.D93.y, WhitePoints.D93.Xn, 9);
            Assert.Equal((1 - WhitePoints.D93.x - WhitePoints.D93.y) / WhitePoints.D93.y, WhitePoints.D93.Zn, 9);
            Assert.False(WhitePoints.D93.Equals(WhitePoints.D_Cinema));
        }

        [Fact]
        public void Colour_temperature_of_D65_is_about_6504K()
        {
            Assert.InRange(Formulas.CCT(Formulas.N(0.3127, 0.3290)), 6495, 6515);

            // The daylight locus at 6504 K lands on D65.
            Formulas.CCT_DSeries(6504, out double x, out double y);
            Assert.Equal(0.3127, x, 3);
            Assert.Equal(0.3291, y, 3);
        }

        [Fact]
        public void Lab_and_DeltaE2000_on_known_values()
        {
            Assert.Equal(49.496, Formulas.Yn_To_L(0.18), 3);

            Formulas.LabCH(95.047, 100, 108.883, 95.047, 100, 108.883, out double L, out double a, out double b, out double C, out double H);
            Assert.Equal(100, L, 6);
            Assert.Equal(0, a, 6);
            Assert.Equal(0, b, 6);

            // Sharma, Wu, Dalal (2005) test pairs 1 and 7.
            Assert.Equal(2.0425, Formulas.DeltaE2000(50, 2.6772, -79.7751, 50, 0, -82.7485), 4);
            Assert.Equal(2.3669, Formulas.DeltaE2000(50, 0, 0, 50, -1, 2), 4);
            Assert.Equal(0, Formulas.DeltaE2000(60, 10, -5, 60, 10, -5), 9);
        }

        [Fact]
        public void Gamma_and_DICOM_JND()
        {
            Assert.Equal(2.2, Formulas.GammaAbsolute(System.Math.Pow(0.5, 2.2), 0.5), 9);

            // DICOM PS3.14 grayscale standard display function: JND 1 is 0.05 cd/m², JND 1023 about 3993 cd/m².
            Assert.Equal(0.05, Formulas.JND_To_Y(1), 4);
            Assert.InRange(Formulas.JND_To_Y(1023), 3990, 3997);
            Assert.Equal(100, Formulas.JND_To_Y(Formulas.Y_To_JND(100)), 1);
        }

        [Fact]
        public void Each_EOTF_maps_stimulus_to_luminance_and_back()
        {
            // (formula, stimulus, black, peak, published relative luminance)
            var cases = new (GammaFormulas, double, double, double, double)[]
            {
                (GammaFormulas.StudioRGB, 0.5, 0, 100, 0.21404),         // IEC 61966-2-1
                (GammaFormulas.StudioRGB, 0.04045, 0, 100, 0.0031308),   // the knee of the linear segment
                (GammaFormulas.ITU_BT1886, 0.5, 0, 100, 0.18946),        // BT.1886 with zero black: 0.5^2.4
                (GammaFormulas.ITU_BT1886, 0, 0.1, 100, 0.001),          // black stimulus gives Lb
                (GammaFormulas.ST_2084_HDR, 0.50808, 0, 10000, 0.01),    // SMPTE ST 2084: 100 cd/m²
                (GammaFormulas.ST_2084_HDR, 0.75183, 0, 10000, 0.1),     // 1000 cd/m²
                (GammaFormulas.HLG, 0.75, 0, 1000, 0.2030),              // BT.2100 / BT.2408: 75% is 203 cd/m² on 1000
                (GammaFormulas.HLG, 0, 0.5, 1000, 0.0005),               // BT.2100: the black lift puts stimulus 0 at Lb
                (GammaFormulas.L_STAR, 0.5, 0, 100, 0.18419),            // L* 50 is Y 18.42
                (GammaFormulas.PowerFunction, 0.5, 0, 100, 0.21764),     // 0.5^2.2
                (GammaFormulas.CustomGamma, 0.6, 0, 100, 0.29357),       // a custom curve of 2.4 throughout: 0.6^2.4
            };
            var points = new[] { 0.1, 0.3, 0.5, 0.7, 0.9 };
            var custom = new CustomGammaSpline("2.4", points, points.Select(p => System.Math.Pow(p, 2.4)).ToList());

            foreach (var (formula, stimulus, minY, maxY, luminance) in cases)
            {
                var gamma = GammaFormulaGenerator.GetGammaController(formula, custom);
                var linear = gamma.EOTF(stimulus, minY, maxY);
                Assert.True(System.Math.Abs(luminance - linear) < 2e-4, $"{formula} EOTF({stimulus}) = {linear}, expected {luminance}");
                var back = gamma.OETF(linear, minY, maxY);
                Assert.True(System.Math.Abs(stimulus - back) < 1e-4, $"{formula} OETF({linear}) = {back}, expected {stimulus}");
            }
        }

        [Fact]
        public void Video_level_12bit_white_round_trips_through_XYZ()
        {
            // Video range: code 256 is black and 3760 (235 x 16) is white.
            var gamut = CalGamut.GetD65();
            var gamma = GammaFormulaGenerator.GetGammaController(GammaFormulas.PowerFunction, null);
            var xyz = BaseINN_Node.ToXYZ(3760, 3760, 3760, ColorspaceLUT_LookUpSpace.SignalRGB_Lut12Bit, 0, 100, gamut, gamma, true);
            Assert.Equal(1, xyz.Yn, 3);
            var back = BaseINN_Node.FromXYZ(xyz, ColorspaceLUT_LookUpSpace.SignalRGB_Lut12Bit, 0, 100, gamut, gamma, true);
            Assert.Equal(3760, back.Item2);
        }

        [Fact]
        public void EPD3_full_stimulus_reaches_peak_on_a_bright_display()
        {
            // 400 cd/m² is above the polynomial's value at stimulus 1, so the search bound is widened.
            Assert.Equal(1, new GammaEPD3().EOTF(1, 0, 400), 6);
        }

        [Fact]
        public void BT2390_reference_peak_is_found_from_a_sample()
        {
            var eetf = new Gamma_BT2390_EETF();
            Assert.Equal(600, eetf.GetReferenceY_FromPeakY(0.74, eetf.EOTF(0.74, 0, 600) * 600, 0), 3);
        }

        [Fact]
        public void LStar_point_gamma_3_gives_the_curve()
        {
            // L* 50 is Y 18.42, the same as the L* EOTF above.
            Assert.Equal(0.18419, GammaFormulaGenerator.GetGammaController(GammaFormulas.L_STAR, null).LinearizePointGamma(0.5, 3, 0, 100), 5);
        }

        [Fact]
        public void Flat_spectrum_through_CIE_1931_gives_the_white_point()
        {
            // CIE 15: equal energy E is x = y = 1/3; D65 is x 0.3127, y 0.3290.
            foreach (var (illuminant, xWhite, yWhite) in new[] { (Illuminants.E, 1 / 3.0, 1 / 3.0), (Illuminants.D65, 0.3127, 0.3290) })
            {
                var read = new SpectrumReadResult(illuminant, System.DateTime.Now);
                for (int nm = 380; nm <= 780; nm += 5)
                    read.SpectrumData.Add(new WaveLengthData(nm, 1));
                double X = 0, Y = 0, Z = 0;
                Formulas.ConvertSpectrumToXYZ(ColorMatchingFunction.StandardObserver_2_Degree, new SpectrumReadData(read), ref X, ref Y, ref Z);

                Formulas.xyz(X, Y, Z, out double x, out double y, out _);
                Assert.Equal(xWhite, x, 3);
                Assert.Equal(yWhite, y, 3);
            }
        }

        [Fact]
        public void Bit_and_percent_conversions()
        {
            // Data range, 8 bit: 50% is 127.5, rounded half to even.
            Assert.Equal(128, Utility.GetBitFromPercent(50, true, false));
            // Video range: 0% and 100% are 16/235 (8 bit) and 64/940 (10 bit).
            Assert.Equal(16, Utility.GetBitFromPercent(0, true, true));
            Assert.Equal(235, Utility.GetBitFromPercent(100, true, true));
            Assert.Equal(940, Utility.GetBitFromPercent(100, false, true));
            // Out of range percents clamp unless allowed.
            Assert.Equal(255, Utility.GetBitFromPercent(120, true, false));
            Assert.Equal(0, Utility.GetBitFromPercent(-10, true, true));
            Assert.Equal(-6, Utility.GetBitFromPercentAllowOutOfRange(-10, true, true));

            Assert.Equal(100, Utility.GetPercentActualFromBit(940, false, true), 9);
            Assert.Equal(50, Utility.GetPercentActualFromBit(502, false, true), 9);
            Assert.Equal(50.2, Utility.GetPercentRoundedFromBit(128, true, false), 9);
            Assert.Equal(7.5, Utility.GetIREFromBit(16, true, true, true), 9);
        }

        [Fact]
        public void Pattern_masks_survive_their_text_form()
        {
            var mask = Utility.StringToBitArray("1001");
            Assert.True(mask[0] && !mask[1] && !mask[2] && mask[3]);
            Assert.Equal("1001", Utility.BitArrayToString(mask));
            Assert.True(Utility.CompareBitArrays(mask, Utility.StringToBitArray("1001")));
            Assert.False(Utility.CompareBitArrays(mask, Utility.StringToBitArray("1000")));
            Assert.False(Utility.CompareBitArrays(mask, Utility.StringToBitArray("10010")));
        }

        private static DefaultVertex Node(double x, double y)
        {
            // A plane: natural-neighbour (Sibson) interpolation reproduces it exactly.
            return new DefaultVertex() { Position = new[] { x, y }, Values = new[] { 2 * x + 3 * y + 1 } };
        }

        [Fact]
        public void Delaunay_triangulation_links_neighbouring_cells()
        {
            var square = new[] { Node(0, 0), Node(1, 0.1), Node(0.1, 1), Node(1.1, 1.2) };
            var cells = DelaunayTriangulation<DefaultVertex, DefaultTriangulationCell<DefaultVertex>>.Create(square).Cells.ToList();

            Assert.Equal(2, cells.Count);
            Assert.Same(cells[1], cells[0].Adjacency.Single(c => c != null));
            // Every circumcentre is equally far from its cell's three corners.
            foreach (var cell in cells)
            {
                var distances = cell.Vertices.Select(v => System.Math.Sqrt(v.Position.Zip(cell.CircumcenterPosition, (a, b) => (a - b) * (a - b)).Sum())).ToList();
                Assert.All(distances, d => Assert.Equal(distances[0], d, 9));
            }
        }

        [Fact]
        public void Natural_neighbour_interpolation_blends_the_nodes()
        {
            var nodes = new List<DefaultVertex>
            {
                Node(0, 0), Node(4, 0.2), Node(8.1, 0), Node(0.3, 4), Node(4.2, 3.9), Node(7.9, 4.3),
                Node(0, 8), Node(3.8, 8.2), Node(8, 7.9), Node(2.1, 2.2), Node(6.1, 1.9), Node(1.8, 6.1), Node(6.2, 5.8)
            };
            var target = new DefaultVertex() { Position = new[] { 4.4, 3.1 } };

            InterpolateNN.InterpolateData<DefaultVertex, DefaultTriangulationCell<DefaultVertex>, VoronoiEdge<DefaultVertex, DefaultTriangulationCell<DefaultVertex>>>(nodes, new[] { target }, new double[2]);

            Assert.Equal(2 * 4.4 + 3 * 3.1 + 1, target.Values[0], 6);
        }

        [Fact]
        public void Colour_volume_is_the_sum_of_the_Delaunay_tetrahedra()
        {
            // A box 2 x 3 x 4 (its corners lie on one sphere: a degenerate case) and a
            // tetrahedron with an inner point.
            var box = new List<VolumeVertex>();
            foreach (var x in new[] { 0.0, 2 })
                foreach (var y in new[] { 0.0, 3 })
                    foreach (var z in new[] { 0.0, 4 })
                        box.Add(new VolumeVertex(x, y, z));
            var tetra = new List<VolumeVertex> { new VolumeVertex(0, 0, 0), new VolumeVertex(6, 0, 0), new VolumeVertex(0, 6, 0), new VolumeVertex(0, 0, 6), new VolumeVertex(1, 1, 1) };

            Assert.Equal(24, Volume(box), 9);
            Assert.Equal(36, Volume(tetra), 9);
        }

        private static double Volume(List<VolumeVertex> vertices)
        {
            return Triangulation.CreateDelaunay(vertices).Cells.Sum(t => Triangulation.VolumeOfTetrahedron(t.Vertices[0], t.Vertices[1], t.Vertices[2], t.Vertices[3]));
        }

        [Fact]
        public void Natural_neighbour_lut_interpolation_keeps_nodes_and_blends_between_them()
        {
            // A 3x3x3 grid whose values are a plane of the position (RGB = 2r + 1, g - b, 3b).
            var grid = new List<DelaunayVertex>();
            foreach (var r in new[] { 0.0, 5, 10 })
                foreach (var g in new[] { 0.0, 5, 10 })
                    foreach (var b in new[] { 0.0, 5, 10 })
                        grid.Add(new DelaunayVertex() { inputVals = new[] { r, g, b }, outputVals = new[] { 2 * r + 1, g - b, 3 * b } });
            var points = new[]
            {
                new DelaunayVertex() { inputVals = new[] { 5.0, 5, 5 }, outputVals = new double[3] },
                new DelaunayVertex() { inputVals = new[] { 4.0, 6, 3 }, outputVals = new double[3] },
            };
            int done = 0;

            using (var wrapper = new NaturalNeighborWrapper())
                wrapper.Interpolate(grid.ToArray(), ref points, 1e-4, count => { done += count; return true; });

            Assert.Equal(2, done);
            Assert.Equal(new[] { 11.0, 0, 15 }, points[0].outputVals.Select(v => System.Math.Round(v, 2)));
            Assert.Equal(new[] { 9.0, 3, 9 }, points[1].outputVals.Select(v => System.Math.Round(v, 2)));
        }

        /// <summary>The IR device: its learn call fails.</summary>
        private class FailingUIRT : ICalUIRT
        {
            public bool Connected => true;
            public bool Learn() => throw new System.InvalidOperationException("device unplugged");
            public int LearnPercent => 0;
            public int LearnSignalStrength => 0;
            public string LearnPronto => null;
            public void SendPronto(string prontoCode) { }
            public void Dispose() { }
        }

        /// <summary>The workstation's hardware factory, with the IR device made by the test.</summary>
        private class UIRTFactory : WorkstationHardwareFactorySource, IHardwareFactorySource
        {
            readonly System.Func<ICalUIRT> create;
            public UIRTFactory(System.Func<ICalUIRT> create) : base(null) { this.create = create; }
            public new ICalUIRT GetUIRT() => create();
        }

        private static ValmenexUIRT NewUIRT(System.Func<ICalUIRT> create)
        {
            var source = typeof(HardwareFactory).GetField("Source", BindingFlags.Static | BindingFlags.NonPublic);
            var platform = source.GetValue(null);
            source.SetValue(null, new UIRTFactory(create));
            try { return new ValmenexUIRT(); }
            finally { source.SetValue(null, platform); }
        }

        [Fact]
        public void IR_learn_that_throws_ends_the_learn()
        {
            // Not disposed: the completed handler still sets the wrapper's own wait after releasing this one.
            var uirt = NewUIRT(() => new FailingUIRT());
            var command = new DVDCommand() { Pronto = "learnt before" };
            Assert.True(uirt.BeginLearnDVDCommand(command, null).WaitOne(5000));
            Assert.Equal("learnt before", command.Pronto);
        }

        [Fact]
        public void IR_device_that_cannot_be_made_leaves_the_wrapper_unconnected()
        {
            ValmenexUIRT uirt = null;
            var making = new System.Threading.Thread(() => uirt = NewUIRT(() => throw new System.InvalidOperationException("no device"))) { IsBackground = true };
            making.Start();
            Assert.True(making.Join(5000));
            using (uirt)
                Assert.False(uirt.Connected);
        }

        [Fact]
        public void Voronoi_edge_leaves_a_right_angled_cell_across_its_hypotenuse()
        {
            // The circumcentre (1, 1) lies on the hull side (2, 0)-(0, 2): the open edge leaves it at right angles,
            // half the widened bounds' diagonal (1.02 x sqrt 2) long.
            var mesh = VoronoiMesh.Create(new[] { new[] { 0.0, 0 }, new[] { 2.0, 0 }, new[] { 0.0, 2 } });
            var ends = mesh.Verticies["2|0"].PerimeterEdges.Cast<VoronoiPerimeterEdge<DefaultVertex, DefaultTriangulationCell<DefaultVertex>>>().Select(e => e.EndPoint);
            Assert.Contains(ends, p => System.Math.Abs(p[0] - 2.02) < 1e-9 && System.Math.Abs(p[1] - 2.02) < 1e-9);
        }

        [Fact]
        public void Natural_neighbour_interpolation_of_several_points_blends_each_alone()
        {
            var nodes = new List<DefaultVertex>
            {
                Node(0, 0), Node(4, 0.2), Node(8.1, 0), Node(0.3, 4), Node(4.2, 3.9), Node(7.9, 4.3),
                Node(0, 8), Node(3.8, 8.2), Node(8, 7.9), Node(2.1, 2.2), Node(6.1, 1.9), Node(1.8, 6.1), Node(6.2, 5.8)
            };
            var targets = new[] { new DefaultVertex() { Position = new[] { 4.4, 3.1 } }, new DefaultVertex() { Position = new[] { 3.0, 5.2 } } };

            InterpolateNN.InterpolateData<DefaultVertex, DefaultTriangulationCell<DefaultVertex>, VoronoiEdge<DefaultVertex, DefaultTriangulationCell<DefaultVertex>>>(nodes, targets, new double[2]);

            Assert.All(targets, t => Assert.Equal(2 * t.Position[0] + 3 * t.Position[1] + 1, t.Values[0], 6));
        }

        [Fact]
        public void PQ_roll_off_holds_the_display_peak_above_a_lower_metadata_peak()
        {
            // Mastered to 500 cd/m² on a 1000 cd/m² display: the roll-off reaches the display peak and stays there.
            var eetf = new Gamma_ST2084_EETF() { MetaDataMax = 500 };
            var peak = Gamma_ST2084.NitsToPQPerc(500);
            Assert.True(eetf.EOTF(peak - 1e-6, 0, 1000) > 0.99);
            Assert.Equal(1, eetf.EOTF(peak, 0, 1000), 6);
            Assert.Equal(1, eetf.EOTF(1, 0, 1000), 6);
        }
    }
}
