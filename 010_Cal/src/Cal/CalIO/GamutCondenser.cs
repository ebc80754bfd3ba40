/*
 * Builds one triangle from two gamut triangles in chromaticity space by choosing a vertex for each
 * primary, red, green and blue, in the same way for each. A Test method checks whether one
 * triangle's vertex lies between the two edges leaving the other triangle's matching vertex and
 * reports which vertex, if either, is contained. The Get method keeps the contained vertex, or
 * otherwise asks a Composite method for the point where an edge of one triangle crosses an edge of
 * the other. Only each vertex and its two adjacent edges are examined, not the whole triangle.
 */
using System;
using System.Windows;
using System.Windows.Media.Converters;

namespace Cal.CalIO
{
    public static class GamutCondenser
    {
        public static GamutTriangle CommonTriangle(GamutTriangle triangle1, GamutTriangle triangle2)
        {
            PointD red = GetRedVal(triangle1, triangle2);
            PointD green = GetGreenVal(triangle1, triangle2);
            PointD blue = GetBlueVal(triangle1, triangle2);

            return new GamutTriangle(red, green, blue);
        }

        /// <summary>
        /// Maps the red test result to a point: the contained red vertex, or an edge crossing when
        /// neither is contained. The default branch is reached only for a value outside the three
        /// enum members.
        /// </summary>
        private static PointD GetRedVal(GamutTriangle triangle1, GamutTriangle triangle2)
        {
            InsideTestResult testResult = TestRed(triangle1, triangle2);
            switch (testResult)
            {
                case InsideTestResult.One_Inside_Two:
                    return triangle1.Red;
                case InsideTestResult.Two_Inside_One:
                    return triangle2.Red;
                case InsideTestResult.NotConatined:
                    return GetCompositRed(triangle1, triangle2);
                default:
                    throw new Exception("TestResult value not accounted for");
            }
        }
        /// <summary>
        /// Same selection as for red, using TestGreen and GetCompositGreen.
        /// </summary>
        private static PointD GetGreenVal(GamutTriangle triangle1, GamutTriangle triangle2)
        {
            InsideTestResult testResult = TestGreen(triangle1, triangle2);
            switch (testResult)
            {
                case InsideTestResult.One_Inside_Two:
                    return triangle1.Green;
                case InsideTestResult.Two_Inside_One:
                    return triangle2.Green;
                case InsideTestResult.NotConatined:
                    return GetCompositGreen(triangle1, triangle2);
                default:
                    throw new Exception("TestResult value not accounted for");
            }
        }
        /// <summary>
        /// Same selection as for red, using TestBlue and GetCompositBlue.
        /// </summary>
        private static PointD GetBlueVal(GamutTriangle triangle1, GamutTriangle triangle2)
        {
            InsideTestResult testResult = TestBlue(triangle1, triangle2);
            switch (testResult)
            {
                case InsideTestResult.One_Inside_Two:
                    return triangle1.Blue;
                case InsideTestResult.Two_Inside_One:
                    return triangle2.Blue;
                case InsideTestResult.NotConatined:
                    return GetCompositBlue(triangle1, triangle2);
                default:
                    throw new Exception("TestResult value not accounted for");
            }
        }
        /// <summary>
        /// Names which triangle's vertex lies within the other's corner; NotConatined means neither
        /// does.
        /// </summary>
        private enum InsideTestResult
        {
            One_Inside_Two,
            Two_Inside_One,
            NotConatined,
        }
        /// <summary>
        /// Red is tested along x: the vertex with the smaller x is checked against the other
        /// triangle's corner, and a tie takes the first branch. It counts as inside when, at its x,
        /// its y is at least the red–blue edge height and at most the red–green edge height. For
        /// example, with triangle1.Red.X 0.64 and triangle2.Red.X 0.68, the else branch checks
        /// whether triangle1.Red.Y lies between triangle2's two red-edge heights at x = 0.64 and
        /// returns One_Inside_Two if so.
        /// </summary>
        private static InsideTestResult TestRed(GamutTriangle triangle1, GamutTriangle triangle2)
        {
            double yMax2;
            double yMin2;
            if (triangle1.Red.X >= triangle2.Red.X)
            {
                yMax2 = Formulas.GetYonLine(triangle2.Red.X, triangle1.Red, triangle1.Blue);
                yMin2 = Formulas.GetYonLine(triangle2.Red.X, triangle1.Red, triangle1.Green);
                if (triangle2.Red.Y >= yMax2 && triangle2.Red.Y <= yMin2)
                {
                    return InsideTestResult.Two_Inside_One;
                }
                else
                {
                    return InsideTestResult.NotConatined;
                }
            }
            else
            {
                yMax2 = Formulas.GetYonLine(triangle1.Red.X, triangle2.Red, triangle2.Blue);
                yMin2 = Formulas.GetYonLine(triangle1.Red.X, triangle2.Red, triangle2.Green);
                if (triangle1.Red.Y >= yMax2 && triangle1.Red.Y <= yMin2)
                {
                    return InsideTestResult.One_Inside_Two;
                }
                else
                {
                    return InsideTestResult.NotConatined;
                }
            }
        }
        /// <summary>
        /// Chooses the edge pair by comparing red y values: when triangle2's red is lower,
        /// triangle1's red–blue edge is paired with triangle2's red–green edge; otherwise
        /// triangle1's red–green edge is paired with triangle2's red–blue edge. The result is
        /// whatever GetLineIntersect returns for those two point pairs.
        /// </summary>
        private static PointD GetCompositRed(GamutTriangle triangle1, GamutTriangle triangle2)
        {
            if (triangle2.Red.Y < triangle1.Red.Y)
            {
                return Formulas.GetLineIntersect(triangle1.Red, triangle1.Blue, triangle2.Red, triangle2.Green);
            }
            else
            {
                return Formulas.GetLineIntersect(triangle1.Red, triangle1.Green, triangle2.Red, triangle2.Blue);
            }
        }
        /// <summary>
        /// Green is tested along y: the vertex with the smaller y is checked and counts as inside
        /// when, at its y, its x is at least the x of the green–blue edge and at most the x of the
        /// green–red edge. A tie in y takes the first branch, testing triangle2's green.
        /// </summary>
        private static InsideTestResult TestGreen(GamutTriangle triangle1, GamutTriangle triangle2)
        {
            double xMax2;
            double xMin2;
            if (triangle1.Green.Y >= triangle2.Green.Y)
            {
                xMax2 = Formulas.GetXonLine(triangle2.Green.Y, triangle1.Green, triangle1.Blue);
                xMin2 = Formulas.GetXonLine(triangle2.Green.Y, triangle1.Green, triangle1.Red);
                if (triangle2.Green.X >= xMax2 && triangle2.Green.X <= xMin2)
                {
                    return InsideTestResult.Two_Inside_One;
                }
                else
                {
                    return InsideTestResult.NotConatined;
                }
            }
            else
            {
                xMax2 = Formulas.GetXonLine(triangle1.Green.Y, triangle2.Green, triangle2.Blue);
                xMin2 = Formulas.GetXonLine(triangle1.Green.Y, triangle2.Green, triangle2.Red);
                if (triangle1.Green.X >= xMax2 && triangle1.Green.X <= xMin2)
                {
                    return InsideTestResult.One_Inside_Two;
                }
                else
                {
                    return InsideTestResult.NotConatined;
                }
            }
        }
        /// <summary>
        /// Compares green x values: when triangle2's green lies further left, triangle1's
        /// green–blue edge is paired with triangle2's green–red edge; otherwise triangle1's
        /// green–red edge is paired with triangle2's green–blue edge.
        /// </summary>
        private static PointD GetCompositGreen(GamutTriangle triangle1, GamutTriangle triangle2)
        {
            if (triangle2.Green.X < triangle1.Green.X)
            {
                return Formulas.GetLineIntersect(triangle1.Green, triangle1.Blue, triangle2.Green, triangle2.Red);
            }
            else
            {
                return Formulas.GetLineIntersect(triangle1.Green, triangle1.Red, triangle2.Green, triangle2.Blue);
            }
        }
        /// <summary>
        /// Blue is tested along x in the opposite direction to red: the vertex with the larger x is
        /// checked and counts as inside when, at that x, its y is at least the blue–red edge height
        /// and at most the blue–green edge height. A tie takes the first branch, testing
        /// triangle2's blue.
        /// </summary>
        private static InsideTestResult TestBlue(GamutTriangle triangle1, GamutTriangle triangle2)
        {
            double yMax2;
            double yMin2;
            if (triangle1.Blue.X <= triangle2.Blue.X)
            {
                yMax2 = Formulas.GetYonLine(triangle2.Blue.X, triangle1.Blue, triangle1.Red);
                yMin2 = Formulas.GetYonLine(triangle2.Blue.X, triangle1.Blue, triangle1.Green);
                if (triangle2.Blue.Y >= yMax2 && triangle2.Blue.Y <= yMin2)
                {
                    return InsideTestResult.Two_Inside_One;
                }
                else
                {
                    return InsideTestResult.NotConatined;
                }
            }
            else
            {
                yMax2 = Formulas.GetYonLine(triangle1.Blue.X, triangle2.Blue, triangle2.Red);
                yMin2 = Formulas.GetYonLine(triangle1.Blue.X, triangle2.Blue, triangle2.Green);
                if (triangle1.Blue.Y >= yMax2 && triangle1.Blue.Y <= yMin2)
                {
                    return InsideTestResult.One_Inside_Two;
                }
                else
                {
                    return InsideTestResult.NotConatined;
                }
            }
        }
        /// <summary>
        /// Compares blue y values: when triangle2's blue is lower, triangle1's blue–red edge is
        /// paired with triangle2's blue–green edge; otherwise triangle1's blue–green edge is paired
        /// with triangle2's blue–red edge.
        /// </summary>
        private static PointD GetCompositBlue(GamutTriangle triangle1, GamutTriangle triangle2)
        {
            if (triangle2.Blue.Y < triangle1.Blue.Y)
            {
                return Formulas.GetLineIntersect(triangle1.Blue, triangle1.Red, triangle2.Blue, triangle2.Green);
            }
            else
            {
                return Formulas.GetLineIntersect(triangle1.Blue, triangle1.Green, triangle2.Blue, triangle2.Red);
            }
        }
    }
}
