using System;

namespace LanraVel.Common.Model.FormDefinition.List
{
    /// <summary>
    /// One allowed combination. Picking SourceItem makes TargetItem1 and TargetItem2 valid choices
    /// in the dependent lists.
    /// </summary>
    public class ListRelationModel
    {
        public ListRelationModel()
        {
        }

        /// <summary>
        /// Item ID of source list (list that triggers selection filtering)
        /// </summary>
        public Guid SourceItem { get; set; }

        /// <summary>
        /// Item ID for valid choice in target list 1 (list that has it's selection filtered)
        /// </summary>
        public Guid TargetItem1 { get; set; }

        /// <summary>
        /// Item ID for valid choice in target list 2 (list that has it's selection filtered)
        /// </summary>
        public Guid TargetItem2 { get; set; }
    }
}
