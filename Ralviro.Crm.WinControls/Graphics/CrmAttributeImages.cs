/*
 * Maps CRM attribute types to 16x16 bitmaps from embedded resources and builds a matching
 * ImageList. Each key is "attribute_" plus the enum member's name, and GetImageKey returns that
 * same key. A list item can therefore name its image by key as long as the list came from
 * CreateImageList.
 */
using System;
using Ralviro.Crm.Services.CrmMetadata3;
using Ralviro.Crm.WinControls.Resources;
using System.Windows.Forms;
using System.Drawing;

namespace Ralviro.Crm.WinControls.Graphics
{
	public static class CrmAttributeImages
	{
		public const string ImagePrefix = "attribute_";
		public readonly static string UnknownAttributeKey = "attribute_unknown";


		/// <summary>
		/// Any type with no case of its own, including values added to the enum later, falls back
		/// to the unknown image.
		/// </summary>
		public static Bitmap AttributeImage(AttributeType attributeType)
		{
			switch (attributeType)
			{
				case AttributeType.Boolean:
					return AttributeImages.boolean;
				case AttributeType.Customer:
					return AttributeImages.customer;
				case AttributeType.DateTime:
					return AttributeImages.datetime;
				case AttributeType.Decimal:
					return AttributeImages._decimal;
				case AttributeType.Float:
					return AttributeImages._float;
				case AttributeType.Integer:
					return AttributeImages.integer;
				case AttributeType.Lookup:
					return AttributeImages.lookup;
				case AttributeType.Money:
					return AttributeImages.money;
				case AttributeType.Owner:
					return AttributeImages.owner;
				case AttributeType.PartyList:
					return AttributeImages.partylist;
				case AttributeType.Picklist:
					return AttributeImages.picklist;
				case AttributeType.PrimaryKey:
					return AttributeImages.primarykey;
				case AttributeType.State:
					return AttributeImages.state;
				case AttributeType.Status:
					return AttributeImages.status;
				case AttributeType.String:
					return AttributeImages._string;
				case AttributeType.UniqueIdentifier:
					return AttributeImages.uniqueidentifier;
				default:
					return AttributeImages.unknown;
			}
		}

		public static ImageList CreateImageList()
		{
			ImageList imageList = new ImageList();
			imageList.ImageSize = new Size(16, 16);
			Bitmap bm;

			// Adds one image per enum value under a key such as "attribute_Money", so the keys
			// line up with those from GetImageKey.
			foreach (AttributeType at in Enum.GetValues(typeof(AttributeType)))
			{
				bm = AttributeImage(at);
				imageList.Images.Add(ImagePrefix + at.ToString(), bm);
			}
			// The fallback key is added on top of the per-type entries, so a list can ask for it
			// directly.
			imageList.Images.Add(UnknownAttributeKey, AttributeImages.unknown);

			return imageList;
		}

		public static string GetImageKey(AttributeType attributeType)
		{
			// Calls AttributeImage only to test for a null resource; in that case the shared
			// unknown key is used in place of the type's own key.
			if (AttributeImage(attributeType) != null)
			{
				return ImagePrefix + attributeType.ToString();
			}
			else
			{
				return UnknownAttributeKey;
			}
		}
	}
}
