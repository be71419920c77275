/*
 * Stores tint data for a character. A ColorScheme pairs a texture asset name with five RGB
 * vectors. A ColorSet holds one body scheme and, for each equipment type, schemes keyed by a
 * string. Both types read and write their fields in one fixed order, so Serialise and DeSerialise
 * must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;
using Belvavio.Engine.Util;

namespace Belvavio.Hammerball
{
	public partial class HB_PlayerBlueprint
	{
		public class ColorScheme
		{
			public string TextureAsset;

			public void DeSerialise(System.IO.BinaryReader br)
			{
				this.TextureAsset = br.ReadString();
				VectorReader.Read3(br, ref RedChannel);
				VectorReader.Read3(br, ref GreenChannel);
				VectorReader.Read3(br, ref BlueChannel);
				VectorReader.Read3(br, ref AlphaChannel);
				VectorReader.Read3(br, ref GuiColor);
			}

			public void Serialise(BinaryWriter bw)
			{
				bw.Write(this.TextureAsset);
				VectorWriter.Write3(bw, ref RedChannel);
				VectorWriter.Write3(bw, ref GreenChannel);
				VectorWriter.Write3(bw, ref BlueChannel);
				VectorWriter.Write3(bw, ref AlphaChannel);
				VectorWriter.Write3(bw, ref GuiColor);
			}

			/// <summary>
			/// Every channel starts at Vector3.One, so a scheme that is never read keeps all
			/// channels at one.
			/// </summary>
			public Vector3 RedChannel = Vector3.One;
			public Vector3 GreenChannel = Vector3.One;
			public Vector3 BlueChannel = Vector3.One;
			public Vector3 AlphaChannel = Vector3.One;
			public Vector3 GuiColor = Vector3.One;
		}
		public class ColorSet
		{
			public ColorScheme BodyScheme
			{
				get
				{
					return body;
				}
			}

			private ColorScheme body = new ColorScheme();
			/// <summary>
			/// One dictionary per HB_Item.EqType value, indexed by the enum cast to int; the
			/// constructor fills every slot.
			/// </summary>
			private List<Dictionary<string, ColorScheme>> items = new List<Dictionary<string, ColorScheme>>((int)HB_Item.EqType.COUNT);

			public ColorSet()
			{
				for (int i = 0; i < (int)HB_Item.EqType.COUNT; i++)
				{
					items.Add(new Dictionary<string, ColorScheme>());
				}
			}

			public void DeSerialise(System.IO.BinaryReader br)
			{
				// Only the body scheme is replaced; the item dictionaries are not cleared, so
				// reading adds to or overwrites existing entries.
				body = new ColorScheme();
				body.DeSerialise(br);

				for (int i = 0; i < (int)HB_Item.EqType.COUNT; i++)
				{
					int numSchemes = br.ReadInt32();
					for (int j = 0; j < numSchemes; j++)
					{
						string key = br.ReadString();
						ColorScheme cs = new ColorScheme();
						cs.DeSerialise(br);
						// Indexer assignment means a key repeated in the stream keeps the last
						// scheme read.
						items[i][key] = cs;
					}
				}
			}

			public void Serialise(BinaryWriter bw)
			{
				body.Serialise(bw);
				for (int i = 0; i < (int)HB_Item.EqType.COUNT; i++)
				{
					bw.Write(items[i].Count);
					foreach (KeyValuePair<string, ColorScheme> kvp in items[i])
					{
						bw.Write(kvp.Key);
						kvp.Value.Serialise(bw);
					}
				}
			}

			public void SetScheme(HB_Item.EqType eqType, string bpAsset, ColorScheme scheme)
			{
				// Fields are copied into the stored scheme, so objects already returned by
				// GetScheme see the change; bpAsset must already be a key in that slot or the
				// indexer throws KeyNotFoundException.
				this.items[(int)eqType][bpAsset].AlphaChannel = scheme.AlphaChannel;
				this.items[(int)eqType][bpAsset].BlueChannel = scheme.BlueChannel;
				this.items[(int)eqType][bpAsset].GreenChannel = scheme.GreenChannel;
				this.items[(int)eqType][bpAsset].GuiColor = scheme.GuiColor;
				this.items[(int)eqType][bpAsset].RedChannel = scheme.RedChannel;
				this.items[(int)eqType][bpAsset].TextureAsset = scheme.TextureAsset;
			}

			public ColorScheme GetScheme(HB_Item.EqType type, string bpAsset)
			{
				return items[(int)type][bpAsset];
			}
		}
	}
}
