using System;
using System.Collections.Generic;
using System.Linq;
using LanraVel.Common.Framework.Model;

namespace LanraVel.Common.Model.Map
{
	public class OfflineMapPackageModel : BaseModel
	{
		public Guid WmsModelId { get; set; }

		public string NameDe { get; set; }

		public string NameFr { get; set; }

		public string NameIt { get; set; }

		public string NameEn { get; set; }

		public short Version { get; set; }

		public List<OfflineMapMaterialModel> OfflineMapMaterials { get; set; } = new List<OfflineMapMaterialModel>();

		/// <summary>
		/// False for an empty material list.
		/// </summary>
		public bool HasAnyDownloaded { get => OfflineMapMaterials.Any(o => o.IsDownloaded); }

		/// <summary>Mime type like <code>image/jpeg</code>, with fallback on jpeg if not filled for compatibility</summary>
		/// <example>The service may return "image/jpg" (mime jpeg), use <see cref="GetFileExtension"/> to convert to "jpg"</example>
		public string TileFormat { get; set; } = "image/jpg";

		/// <summary>
		/// Defaults to 256-pixel tiles when the server sends no size.
		/// </summary>
		public short TileSizeInPixels { get; set; } = 256;

		/// <summary>
		/// jpg or png
		/// </summary>
		public string GetFileExtension()
		{
			// Null or unknown formats fall back to jpg, e.g. "image/webp" gives "jpg". Matching
			// ignores case.
			if (TileFormat == null)
				return "jpg";
			else
			{
				switch (TileFormat.ToLower())
				{
					case "image/png":
					case "png":
						return "png";

					case "image/jpeg":
					case "image/jpg":
					case "jpg":
					case "jpeg":
						return "jpg";

					default:
						return "jpg";
				}
			}
		}

		/// <summary>
		/// Only png tiles are treated as transparent.
		/// </summary>
		public bool HasTransparency { get => GetFileExtension() == "png"; }

		/// <summary>
		/// Same lookup as MapLayerModel.GetOfflineMapMaterialFor, limited to this package:
		/// inclusive bounds, downloaded materials only.
		/// </summary>
		public OfflineMapMaterialModel GetOfflineMapMaterialFor(int x, int y, int z)
		{
			foreach (var mapMaterial in OfflineMapMaterials.Where(m => m.Z == z))
			{
				if (mapMaterial.IsDownloaded &&
					 mapMaterial.TileStartX <= x && mapMaterial.TileEndX >= x &&
					 mapMaterial.TileStartY <= y && mapMaterial.TileEndY >= y)
				{
					return mapMaterial;
				}
			}

			return null;
		}

		/// <summary>
		/// Return the display name depending on the language code (like "de-ch")
		/// </summary>
		/// <example>de for de-ch</example>
		public string GetName(string codeLanguage)
        {
            // Matches exact codes only, so pass "de" rather than "de-ch". Any other code returns
            // NameEn. codeLanguage must not be null.
            switch (codeLanguage.ToLower())
            {
                case "de":
					return NameDe;
                case "fr":
					return NameFr;
                case "it":
					return NameIt;
                default:
					return NameEn;
            }
        }
	}
}
