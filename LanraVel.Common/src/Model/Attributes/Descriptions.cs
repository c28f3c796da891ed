/*
 * Two attributes for fields. One describes a formula with optional documentation, applicable field
 * types and an image URL; the other describes an extra parameter. The formula constructors chain,
 * each adding one value to those set by the previous one, so any property that no chosen
 * constructor sets stays null.
 */
using LanraVel.Common.Model.Enums;
using System;
using System.Collections.Generic;

namespace LanraVel.Common.Model.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class FormulaDescriptionAttribute : Attribute
    {
        public string FormulaDescriptionValue { get; private set; }
        public string FormulaDocumentation { get; private set; }
        public List<FormFieldType> FormulaFieldTypes { get; private set; }
        public string ImageUrl { get; private set; }

        public FormulaDescriptionAttribute(string description)
        {
            FormulaDescriptionValue = description;
        }

        public FormulaDescriptionAttribute(string description, string documentation) : this(description)
        {
            FormulaDocumentation = documentation;
        }

        public FormulaDescriptionAttribute(string description, string documentation, params FormFieldType[] fieldTypes) : this(description, documentation)
        {
            // Stays null unless a constructor taking fieldTypes runs; when no field types are
            // passed, params yields an empty list.
            FormulaFieldTypes = new List<FormFieldType>(fieldTypes);
        }

        public FormulaDescriptionAttribute(string description, string documentation, string imageUrl, params FormFieldType[] fieldTypes) : this(description, documentation, fieldTypes)
        {
            ImageUrl = imageUrl;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ExtraParameterDescriptionAttribute : Attribute
    {
        public string ExtraParameterDefinitionValue { get; private set; }

        public ExtraParameterDescriptionAttribute(string description)
        {
            ExtraParameterDefinitionValue = description;
        }
    }
}
