/*
 * A flat serialization shape for one list-item value. It has a nullable slot for each kind of
 * value, plus a comment and an order, and no behaviour of its own.
 */
using Newtonsoft.Json;
using System;
using System.Text.Json.Serialization;

namespace LanraVel.Common.Model.FormData
{
    public class ListItemValueBackupModel
    {
        public ListItemValueBackupModel()
        {
        }

        #region Properties

        public Guid Id { get; set; }
        public Guid? ValueListItemId { get; set; }
        public Guid? ValueUserGroupId { get; set; }
        public string ValueStr { get; set; }
        public decimal? ValueNum { get; set; }
        public Guid? ValueChildId { get; set; }
        public Guid? ValueExternalItemId { get; set; }
        public string Comment { get; set; }
        public int Order { get; set; }

        #endregion
    }
}
