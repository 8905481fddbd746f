/*
 * Builds lookup tables for entity icons at type initialization by reflecting over the Bitmap
 * properties in the entity image resources. Each property name splits into an entity name and a
 * numeric type code. The tables serve lookups by name or by code, and type codes of 10000 and
 * above stand for custom entities. Image keys are "entity_" plus the entity name, matching the
 * entries CreateImageList adds.
 */
using System;
using System.Collections.Generic;
using Ralviro.Crm.Metadata;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using Ralviro.Crm.WinControls.Resources;

namespace Ralviro.Crm.WinControls.Graphics
{
	public static class CrmEntityImages
	{
		public const string ImagePrefix = "entity_";
		/// <summary>
		/// Set only in the static constructor, and only when a resource carries code 10000;
		/// otherwise it stays null.
		/// </summary>
		public static readonly string CustomEntityKey;
		public static readonly string NoImageKey = "entity_noimage";
		private static readonly Dictionary<string, Bitmap> _entityTypeNameDict = new Dictionary<string,Bitmap>();
		private static readonly Dictionary<int, Bitmap> _entityTypeCodeDict = new Dictionary<int, Bitmap>();
		private static readonly Dictionary<int, string> _entityTypeCodeToEntityTypeNameDict = new Dictionary<int, string>();
		private static readonly Dictionary<string, int> _entityTypeNameToEntityTypeCodeDict = new Dictionary<string, int>();
		private static readonly Bitmap _customEntityImage;
		private static readonly Bitmap _noImage;


		static CrmEntityImages()
		{
			Type type = typeof(EntityImages);

			// Reads the non-public static properties of EntityImages; only Bitmap properties whose
			// name splits into exactly two parts on '_' count, e.g. "foo_12" gives name "foo" and
			// code 12.
			PropertyInfo[] pis = type.GetProperties(BindingFlags.Static | BindingFlags.NonPublic);
			foreach (PropertyInfo pi in pis)
			{
				if (pi.PropertyType == typeof(Bitmap))
				{
					string[] split = pi.Name.Split('_');
					if (split.Length == 2)
					{
						string name = split[0];
						// A second part that is not an integer throws here. A repeated name or
						// code throws on Add. Either exception happens inside the static
						// constructor, which makes the class unusable.
						int code = int.Parse(split[1]);
						Bitmap bm = (Bitmap)pi.GetValue(null, null);

						_entityTypeCodeDict.Add(code, bm);
						_entityTypeNameDict.Add(name, bm);
						_entityTypeCodeToEntityTypeNameDict.Add(code, name);
						_entityTypeNameToEntityTypeCodeDict.Add(name, code);

						// The resource with code 10000 doubles as the icon for any custom entity.
						if (code == 10000)
						{
							_customEntityImage = bm;
							CustomEntityKey = ImagePrefix + name;
						}
					}
				}
			}

			_noImage = EntityImages.noimage;
		}

		public static string GetImageKey(CrmEntityMetadata entity)
		{
			if (_entityTypeNameDict.ContainsKey(entity.Name))
			{
				return ImagePrefix + entity.Name;
			}

			// An entity with no icon of its own but a code of 10000 or more counts as custom;
			// anything else gets the no-image key.
			if (entity.ObjectTypeCode >= 10000)
			{
				return CustomEntityKey;
			}

			return NoImageKey;
		}

		public static string GetImageKey(string entityTypeName)
		{
			if (_entityTypeNameDict.ContainsKey(entityTypeName))
			{
				return ImagePrefix + entityTypeName;
			}

			if (_entityTypeNameToEntityTypeCodeDict.ContainsKey(entityTypeName))
			{
				int typeCode = _entityTypeNameToEntityTypeCodeDict[entityTypeName];
				if (typeCode >= 10000)
				{
					return CustomEntityKey;
				}
			}

			return NoImageKey;
		}

		public static Bitmap EntityImage(string entityTypeName)
		{
			// An unknown name returns the custom-entity image, not the no-image bitmap that the
			// int overload falls back to.
			if (_entityTypeNameDict.ContainsKey(entityTypeName))
			{
				return _entityTypeNameDict[entityTypeName];
			}
			else
			{
				return CustomEntityImage;
			}
		}

		public static Bitmap EntityImage(int entityTypeCode)
		{
			if (_entityTypeCodeDict.ContainsKey(entityTypeCode))
			{
				return _entityTypeCodeDict[entityTypeCode];
			}
			else if (entityTypeCode >= 10000)
			{
				return CustomEntityImage;
			}
			else
			{
				return EntityImages.noimage;
			}
		}

		public static Bitmap CustomEntityImage
		{
			get { return _customEntityImage; }
		}

		public static Bitmap NoEntityImage
		{
			get { return _noImage; }
		}

		public static ImageList CreateImageList()
		{
			ImageList imageList = new ImageList();
			imageList.ImageSize = new Size(16, 16);
			Bitmap bm;

			// The custom icon is in the name table under its own name, so CustomEntityKey is among
			// these keys whenever it is set.
			foreach (string key in _entityTypeNameDict.Keys)
			{
				bm = _entityTypeNameDict[key];
				imageList.Images.Add(ImagePrefix + key, bm);
			}
			imageList.Images.Add(NoImageKey, NoEntityImage);

			return imageList;
		}
	}
}
