/*
 * Small descriptors that identify forms, their lists and form data by id. Forms and lists carry
 * versions, forms also carry mandant ids, and each form data entry carries a role and a
 * permission. FormMetadata and ListMetadata print as their id and version.
 */
using System;
using System.Collections.Generic;
using LanraVel.Common.Model.Enums;

namespace LanraVel.Common.Model.FormDefinition.Metadata
{
    public class FormDataMetadata
    {
        public FormDataMetadata()
        {

        }
        public Guid Id { get; set; }
        public UserRole Role { get; set; }
        public UserPermission Permission { get; set; }
    }

    public class FormMetadata
    {
        public FormMetadata()
        {
            // Lists starts empty rather than null. MandantIds has no initializer, so it stays null
            // until assigned.
            Lists = new List<ListMetadata>();
        }

        public Guid Id { get; set; }
        public short Version { get; set; }
        public IList<Guid> MandantIds { get; set; }
        public IList<ListMetadata> Lists { get; set; }

        /// <summary>
        /// Example output: Id=&lt;guid&gt;, Version=3.
        /// </summary>
        public override string ToString()
        {
            return $"Id={Id}, Version={Version}";
        }
    }

    public class ListMetadata
    {
        public Guid Id { get; set; }
        public short Version { get; set; }

        public override string ToString()
        {
            return $"Id={Id}, Version={Version}";
        }
    }
}
