/*
 * Holds an import filter's id, name and activated state.
 */
using System;

namespace LanraVel.Common.Model.DataImport
{
    public  class ImportFilter
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool IsActivated { get; set; }
    }
}
