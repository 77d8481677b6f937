/*
 * Display record of a station's run time. The name is shown only when it adds to the label, and a
 * comparer sorts records by Minutes.
 */
using System;
using System.Collections;
using System.Text;

namespace NodeV2.Service.Interface
{
    public class StationOperationTime
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string Time { get; set; }
        public string Label { get; set; }
        public int Minutes { get; set; }
        public bool ShowName
        {
            get
            {
                // False when the name is empty or equal to the label, which avoids repeating the
                // same text.
                return !String.IsNullOrEmpty(Name) && Name != Label;
            }
        }
        public TimeSpan UnAdjustedRunTime { get; set; }
        public bool ShowTime { get; set; }

        public static IComparer SortByMinutes()
        {
            return new StationOperationTimeComparer();
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            // AppendLine ends the text with a newline.
            sb.AppendLine(string.Format("Index={0}, Name={1}, Label={2}, Minutes={3}, Time={4}", Index, Name, Label, Minutes, Time));

            return sb.ToString();
        }

        private class StationOperationTimeComparer : IComparer
        {

            /// <summary>
            /// Casts both arguments, so anything that is not a StationOperationTime throws
            /// InvalidCastException. A null item compares as 0 against anything, since lifted
            /// comparisons with null are false. Otherwise the order is ascending by Minutes, for
            /// example 5 before 12.
            /// </summary>
            public int Compare(object x, object y)
            {
                var firstStationTime = (StationOperationTime)x;
                var secondStationTime = (StationOperationTime)y;

                if (firstStationTime?.Minutes > secondStationTime?.Minutes)
                {
                    return 1;
                }

                if (firstStationTime?.Minutes < secondStationTime?.Minutes)
                {
                    return -1;
                }

                return 0;
            }
        }
    }
}
