/*
 * Static helpers with no shared state. They truncate a float's fraction to two digits, scale a
 * percentage to minutes and compare ints or floats by a CompareOperation. They also move a value a
 * bounded step toward a target and run an even-odd point-in-polygon test. The rest flatten a
 * Vector3 onto XZ, normalise angles, choose a turn sign and pick the nearer of two positions.
 */
using System;
using UnityEngine;

namespace JalroRen.MathSpace
{
    public static class Math
    {
        /// <summary>
        /// The cast truncates toward zero, so the result keeps the sign of value: 3.456 gives
        /// (0.456*100)=45.6, truncated to 45, and -2.75 gives -75.
        /// </summary>
        public static int GetDecimalPartAsInt(this float value)
        {
            int intValue = (int)value;

            return (int)((value - intValue) * 100);
        }

        /// <summary>
        /// Integer division truncates, so 50 gives 30 but 33 gives 1980/100 = 19.
        /// </summary>
        public static int PercentToMinutes(this int value)
        {
            return (60*value)/100;
        }
        
        /// <summary>
        /// Any value outside the six listed cases throws rather than returning false.
        /// </summary>
        public static bool CompareFloats(float a, float b, CompareOperation operation)
        {
            return operation switch
            {
                CompareOperation.Equal => a == b,
                CompareOperation.NotEqual => a != b,
                CompareOperation.GreaterThan => a > b,
                CompareOperation.GreaterThanOrEqual => a >= b,
                CompareOperation.LessThan => a < b,
                CompareOperation.LessThanOrEqual => a <= b,
                _ => throw new Exception("Invalid compare operation")
            };
        }

        public static bool CompareInts(int a, int b, CompareOperation operation)
        {
            return operation switch
            {
                CompareOperation.Equal => a == b,
                CompareOperation.NotEqual => a != b,
                CompareOperation.GreaterThan => a > b,
                CompareOperation.GreaterThanOrEqual => a >= b,
                CompareOperation.LessThan => a < b,
                CompareOperation.LessThanOrEqual => a <= b,
                _ => throw new Exception("Invalid compare operation")
            };
        }

        /// <summary>
        /// Moves value toward direction by step and clamps so it never passes it: step 2, direction
        /// 5, value 4 gives 6, clamped to 5. Equal inputs return value unchanged.
        /// </summary>
        public static float ChangeFloatIntoDirection(float step, float direction, float value)
        {
            float answer;

            if (value > direction)
            {
                answer = value - step;
                
                if (answer < direction)
                    answer = direction;
            }
            else if (value < direction)
            {
                answer = value + step;
                
                if (answer > direction)
                    answer = direction;
            }
            else
            {
                answer = value;
            }

            return answer;
        }

        /// <summary>
        /// Even-odd ray casting that counts the edges crossed by a horizontal line to the left of
        /// point. An empty array leaves j at -1, skips the loop and returns false.
        /// </summary>
        public static bool IsPointInPolygon(Vector2[] polygon, Vector2 point)
        {
            bool isInside = false;
    
            // Iterate through the polygon edges
            int j = polygon.Length - 1; // The last vertex is the 'previous' one to start with
    
            for (int i = 0; i < polygon.Length; i++)
            {
                // Check if the point's Y coordinate is within the y-coordinates of the edge
                if ((polygon[i].y < point.y && polygon[j].y >= point.y) ||
                    (polygon[j].y < point.y && polygon[i].y >= point.y))
                {
                    // Calculate the X intersection of the edge with the line at point's Y coordinate
                    if (polygon[i].x + (point.y - polygon[i].y) / (polygon[j].y - polygon[i].y) * (polygon[j].x - polygon[i].x) < point.x)
                    {
                        isInside = !isInside;
                    }
                }
                j = i; // Move to the next edge
            }
    
            return isInside;
        }

        /// <summary>
        /// The result takes the 3D x and z and drops the height y.
        /// </summary>
        public static Vector2 VecThreeToVecTwo(Vector3 vector)
        {
            return new Vector2(vector.x, vector.z);
        }

        public static float StandardizeRotationAngle(float angle)
        {
            float result = angle;

            // C# % keeps the dividend's sign, so 450 gives 90 but -90 stays -90 until the next
            // step turns it into 270.
            result %= 360;
            
            if (result < 0) //Keep positive
                result = 360 + result;

            return result;
        }

        /// <summary>
        /// Returns 1 or -1 depending on which way round the circle is shorter. For start 350 and
        /// target 10, clockwise is 340 and counterClockwise is 20, so it returns 1. For start 10
        /// and target 350, counterClockwise is 340 and clockwise is 20, so it returns -1.
        /// </summary>
        public static int DirectionToNerestAngle(float startAngle, float targetAngle)
        {
            if (startAngle > targetAngle)
            {
                float clockwise = startAngle - targetAngle;
                float counterClockwise = 360 - startAngle + targetAngle;
                return clockwise < counterClockwise? -1 : 1;
            }
            if (startAngle < targetAngle)
            {
                float counterClockwise = targetAngle - startAngle;
                float clockwise = 360 - targetAngle + startAngle;
                return counterClockwise < clockwise? 1 : -1;
            }

            return 1; //Consider true in equals case
        }

        /// <summary>
        /// Returns 1 only when pos1 is strictly closer; a tie returns 2.
        /// </summary>
        public static int NearestPosToPos(Vector3 pos1, Vector3 pos2, Vector3 target)
        {
            float distAB = Vector3.Distance(pos1, target);
            float distCB = Vector3.Distance(pos2, target);

            return distAB < distCB ? 1 : 2;
        }
    }
}
