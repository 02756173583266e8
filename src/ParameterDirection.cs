using System.Linq;
using System.CodeDom;

namespace Welririx.MetaData
{
    /// <summary>
    /// The ParameterDirection was brought back in order to represent more
    /// than Input and Output direction since after the upgrade of the DAL
    /// 6.5.4487 the Binding Wizard Generator project is using the MetaData 
    /// information via the ParameterInfo object. Ideally the object could simply
    /// take the MetaData.OutColumn or MetaData.InColumn and pluck 
    /// it into the ParameterInfo object. However due to the system design
    /// and the consideration that the OutColumn is the one that really matters.
    /// The dev opted to program in the direction which lead to a lot of bugs since the
    /// OutColumn is only used for results.
    /// 
    /// NOTE A bug was encountered where a Column would appear on a stored 
    /// procedure Inparams and its Direction would be "Ref" why because the In variable
    /// simply controls how to assign, it does not represent what is in the database. 
    /// So therefore it could be out or in. Therefor we programmed in the ParameterInfo
    /// constructor to use the data from SQL vs the data from MetaData.
    /// </summary>
    public struct ParameterDirection
    {
        /// <summary>
        /// This enum is used to control the possible variants in the 
        /// MetaData to ParameterInfo directions.
        /// </summary>
        public enum Direction
        {
            /// <summary>
            /// A param type [In]
            /// </summary>
            In,
            /// <summary>
            /// A param type [Out]
            /// </summary>
            Out,
            /// <summary>
            /// A param type [Ref]
            /// </summary>
            Ref,
            /// <summary>
            /// A combined param type [In and Out]
            /// </summary>
            InOut,
            /// <summary>
            /// A combined param type [Out and Ref]
            /// </summary>
            OutRef,
            /// <summary>
            /// A combined param type [In and Ref]
            /// </summary>
            InRef,
            /// <summary>
            /// A combined param type [In, Out and Ref]
            /// </summary>
            InOutRef
        }

        /// <summary>
        /// Returns whether the Directions match from MetaData to Full Data.
        /// IE FieldDirrection.Out and Direction.Out or IE.
        /// Direction.IN and Direction.Out
        /// </summary>
        /// <param name="d">The direction type</param>
        /// <param name="fd">The field direction type</param>
        /// <returns>whether its a true match or not</returns>
        public static bool Equals(Direction d, FieldDirection fd)
        {
            // Starts false so any FieldDirection value outside In, Out and Ref, which no case
            // handles, reports no match.
            bool retVal = false;
            // The test is one-way: d is the combined value and fd a single direction, so
            // Equals(Direction.InOut, FieldDirection.In) and Equals(Direction.InOut,
            // FieldDirection.Out) are both true.
            switch (fd)
            {
                case FieldDirection.In:
                    // Every combined value that holds In counts, so InOutRef, InOut and InRef all
                    // match an In field as well as plain In.
                    retVal = (d == Direction.InOutRef || d == Direction.In || d == Direction.InOut || d == Direction.InRef);
                    break;
                case FieldDirection.Out:
                    // Every combined value that holds Out matches, while a plain In or Ref never
                    // does.
                    retVal = (d == Direction.InOutRef || d == Direction.Out || d == Direction.InOut || d == Direction.OutRef);
                    break;
                case FieldDirection.Ref:
                    // Ref matches any value that names Ref, so InRef matches here and also under
                    // FieldDirection.In.
                    retVal = (d == Direction.InOutRef || d == Direction.Ref || d == Direction.InRef || d == Direction.OutRef);
                    break;
            }
            // A new member added to Direction is false for every field direction until it is
            // listed in the cases above.
            return retVal;
        }
    }
}
