/*
 * Pairs an XNA Effect with a Material holding its parameter values, plus a map of "auto"
 * parameters that are refreshed from the scene at draw time. Shaders come from an existing Effect
 * through CreateFromEffect, which sorts the effect's parameters into material entries. They also
 * come from binary data through the DeSerialise overloads, which read a Material, load and clone
 * its effect, and push the stored values onto it. Prepare writes camera, object and time values
 * into the auto parameters. Camera values are guarded by static flags shared by every Shader until
 * ResetSharedEffectParameters clears them. CommitAllParameters re-applies material values, and
 * Serialise writes the layout the reader expects.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

using System.IO;
using Belvavio.Engine.Resource;
using Belvavio.Engine.Util;
#endregion // Using Statements

namespace Belvavio.Engine.Graphics
{
	public class Shader
	{
		#region Variables

		/// <summary>
		/// Fallback used by CommitAllParameters when a texture still fails to load after its
		/// retries; if nothing assigns it, the parameter is set to null.
		/// </summary>
		public static Texture2D FailTexture;
		/// <summary>
		/// Replaced by ChangeEffect and disposed by Dispose; the keys in autoParams belong to
		/// whichever Effect is held here.
		/// </summary>
		public Effect Effect;
		Material material;
		/// <summary>
		/// Resource group passed to LoadTexture by CommitAllParameters; set by the loading
		/// constructor and copied by Clone, and null for shaders made by CreateFromEffect or the
		/// default constructor.
		/// </summary>
		string resource;
		public Material Material {
			get { return material; }
		}
        #endregion

        #region Properties

        /// <summary>Auto parameter map.</summary>
        public Dictionary<EffectParameter, AutoParam> AutoParams {
            get { return autoParams; }
            set { autoParams = value; }
        }
        /// <summary>
        /// Keys are parameter objects of the current Effect, not names, so they have to be remapped
        /// whenever the Effect is swapped (see ChangeEffect).
        /// </summary>
        Dictionary<EffectParameter, AutoParam> autoParams = new Dictionary<EffectParameter, AutoParam>();

        #endregion // Properties
        #region Constructors and Destructor

        /// <summary>Default constructor</summary>
		public Shader() {
		}

		/// <summary>Constructor.</summary>
		/// <param name="effect"></param>
		/// <param name="material"></param>
		public Shader(Effect effect, Material material) {
			this.Effect = effect;
			this.material = material;
		}

		/// <summary>Constructor.</summary>
		/// <param name="material"></param>
		/// <param name="content"></param>
		/// <param name="device"></param>
		/// <param name="resourceGroup"></param>
		public Shader(Material material, ContentLoader content, GraphicsDevice device, string resourceGroup) {
			// Cloning onto the device gives this shader its own Effect, so its parameter values
			// can be set without changing the instance the loader returned.
			Effect = content.LoadEffect(material.EffectAsset, resourceGroup).Clone(device);
			this.material = material;
            resource = resourceGroup;
		}
		#endregion // Constructors and Destructor

        #region Factory

		/// <summary>
		/// Builds a Material by inspecting every parameter of the effect, so values already set on
		/// the effect become the material's starting values.
		/// </summary>
		public static Shader CreateFromEffect(Effect effect, string asset) {
			Material mat = new Material();

			Shader sh = new Shader(effect, mat);

			// EffectAsset keeps the extension and Name drops it: "shaders/Water.fx" gives
			// EffectAsset "Water.fx" and Name "Water".
			mat.EffectAsset = Path.GetFileName(asset);
			mat.Name = Path.GetFileNameWithoutExtension(asset);

			// With a null effect the shader has a named but empty material and no auto parameters.
			if (effect == null) return sh;

			foreach (EffectParameter param in effect.Parameters) {

				switch (param.Name) {
					// ViewProj is the only name turned into an auto parameter here; it does not
					// also become a material entry.
					case "ViewProj":
						{
							sh.CreateAutoParam(param.Name, AutoParam.CAMERA_VIEW_PROJ);
							continue;
						}
					// These names are skipped entirely, becoming neither auto parameters nor
					// material entries.
					case "World":
					case "WorldViewProj":
					case "SkinnedMatrices":
					case "CameraPos":
					case "CameraPosition":
					case "LightDirection":
						{
							continue;
						}
				}
				
				// Textures are recorded with an empty path; the loaders skip empty paths, so the
				// texture stays unset until a path is assigned to the material.
				if (param.ParameterType == EffectParameterType.Texture) {
					mat.AddParameter(param.Name, new Material.Param(Material.ParamType.TEXTURE2D, string.Empty));
					continue;
				}
				switch (param.ParameterClass) {
                    case EffectParameterClass.Vector:
                        // Vectors with any other column count, such as 1, are not recorded in the
                        // material.
                        switch (param.ColumnCount) {
                            case 2:
                                mat.AddParameter(param.Name, new Material.Param(Material.ParamType.VECTOR2, param.GetValueVector2()));
                                break;
                            case 3:
                                mat.AddParameter(param.Name, new Material.Param(Material.ParamType.VECTOR3, param.GetValueVector3()));
                                break;
                            case 4:
                                mat.AddParameter(param.Name, new Material.Param(Material.ParamType.VECTOR4, param.GetValueVector4()));
                                break;
                        }
                        break;
                    case EffectParameterClass.Matrix:
                        mat.AddParameter(param.Name, new Material.Param(Material.ParamType.MATRIX, param.GetValueMatrix()));
                        break;
                    case EffectParameterClass.Scalar:
                        // A scalar array keeps all its elements, e.g. a float[4] parameter becomes
                        // a FLOAT_ARRAY of length 4; Object and Struct classes fall through and
                        // are not recorded.
                        if (param.Elements.Count > 1) {
                            mat.AddParameter(param.Name, new Material.Param(Material.ParamType.FLOAT_ARRAY, param.GetValueSingleArray(param.Elements.Count)));
                        } else {
                            mat.AddParameter(param.Name, new Material.Param(Material.ParamType.FLOAT, param.GetValueSingle()));
                        }
                        break;
                }
			}

			return sh;
		}
		#endregion

		/// <summary>Dispose</summary>
		public void Dispose() {
            if (autoParams != null) {
                autoParams = null;
            }
            if (material != null) {
                material = null;
            }
            if (Effect != null) {
				Effect.Dispose();
				Effect = null; 
			}
		}

		/// <summary>Clone</summary>
		/// <returns></returns>
		public Shader Clone(ContentLoader content, GraphicsDevice device) {
			// The clone shares this shader's Material object, so later material edits are seen by
			// both; it gets its own auto-parameter map once ChangeEffect runs.
			Shader shader = new Shader();

            shader.autoParams = this.autoParams;
            shader.material = this.material;
            shader.resource = resource;

            Effect effect = null;
            // Up to 10 clone attempts, sleeping 1 ms after each exception; the clone targets
            // RenderWindow.GraphicsDevice, and if every attempt throws, effect stays null and
            // Clone returns null.
            for (int i = 0; i < 10; i++) {
                try {
                    effect = Effect.Clone(RenderWindow.GraphicsDevice);
                } catch (Exception) {
                    Thread.Sleep(1);
                    continue;
                }
                break;
            }
            if (effect == null) return null;

            // ChangeEffect must come first so the auto-parameter keys point at the new effect;
            // CommitAllParameters then copies the material values, including reloaded textures,
            // onto it.
            shader.ChangeEffect(effect);
            shader.CommitAllParameters(content);
			return shader;
		}

		/// <summary>
		/// The effect must already be set. Registering the same parameter twice makes
		/// Dictionary.Add throw, and so does a name the effect lacks, since the lookup then yields
		/// null.
		/// </summary>
		public void CreateAutoParam(string paramName, AutoParam autoParam) {
			EffectParameter param = Effect.Parameters[paramName];
			autoParams.Add(param, autoParam);
		}

		/// <summary>
		/// Rebuilds the map by looking up each old parameter's name in the new effect, so the new
		/// effect must contain every auto-parameter name. The old effect is neither disposed nor
		/// kept.
		/// </summary>
		public void ChangeEffect(Effect newEffect) {
			EffectParameterCollection params2 = newEffect.Parameters;
			Dictionary<EffectParameter, AutoParam> autoParams2 = new Dictionary<EffectParameter, AutoParam>(autoParams.Count);

			foreach(KeyValuePair<EffectParameter, AutoParam> kvp in autoParams) {
				autoParams2.Add(params2[kvp.Key.Name], kvp.Value);
			}

			autoParams = autoParams2;
			Effect = newEffect;
		}

		/// <summary>
		/// Shared by all Shader instances: once any shader writes a camera value, the same kind is
		/// skipped in every other shader until ResetSharedEffectParameters clears the flags.
		/// </summary>
		private static bool CameraViewProj   = false;
		private static bool CameraView       = false;
		private static bool CameraProj       = false;
		private static bool CameraWorld      = false;
		public static void ResetSharedEffectParameters() {
			CameraProj = false;
			CameraView = false;
			CameraViewProj = false;
			CameraWorld = false;
		}
		#region Resource Management

        /// <summary>Auto params.</summary>
        public void Prepare(Entity obj) {
            // Per-object form of Prepare: object-bound kinds are written on every call, while
            // camera kinds are written only while their shared flag is clear.
            SceneManager scene = SceneManager.Instance;
            EffectParameter param;
            foreach (KeyValuePair<EffectParameter, AutoParam> kvp in autoParams) {
                param = kvp.Key;
                AutoParam autoParam = kvp.Value;

                switch (autoParam) {
                    case AutoParam.WORLD_VIEW_PROJ: {
                        // XNA uses row vectors, so the object's world transform is applied first
                        // and then the camera's view-projection.
                        Matrix mat = obj.WorldTransform * scene.ActiveCamera.ViewProjection;
                        param.SetValue(mat);
                        break;
                    }
                    case AutoParam.CAMERA_VIEW: {
                        if (!CameraView) {
                            param.SetValue(scene.ActiveCamera.View);
                            CameraView = true;
                        }
                        break;
                    }
                    case AutoParam.CAMERA_VIEW_PROJ: {
                        if (!CameraViewProj) {
                            param.SetValue(scene.ActiveCamera.ViewProjection);
                            CameraViewProj = true;
                        }
                        break;
                    }
                    case AutoParam.CAMERA_PROJ: {
                        if (!CameraProj) {
                            param.SetValue(scene.ActiveCamera.Projection);
                            CameraProj = true;
                        }
                        break;
                    }
                    case AutoParam.CAMERA_WORLD: {
                        if (!CameraWorld) {
                            param.SetValue(scene.ActiveCamera.WorldPosition);
                            CameraWorld = true;
                        }
                        break;
                    }
                    case AutoParam.OBJECT_WORLD: {
                        param.SetValue(obj.WorldTransform);
                        break;
                    }
                    case AutoParam.OBJECT_SKINNING: {
                        // Requires obj.Model to be set whenever a shader holds an OBJECT_SKINNING
                        // parameter.
                        param.SetValue(obj.Model.BoneValues);
                        break;
                    }
                    case AutoParam.TIME: {
                        // The time-based kinds are written on every call, with no shared flag, so
                        // every shader receives the current value.
                        param.SetValue(SceneObject.TotalTimeSeconds);
                        break;
                    }
                    case AutoParam.SIN_TIME: {
                        // Sine and cosine of the total seconds give a value cycling in [-1, 1]
                        // about every 6.28 seconds.
                        param.SetValue((float)Math.Sin(SceneObject.TotalTimeSeconds));
                        break;
                    }
                    case AutoParam.COS_TIME: {
                        param.SetValue((float)Math.Cos(SceneObject.TotalTimeSeconds));
                        break;
                    }
                }
            }
        }

        /// <summary>Auto params.</summary>
        public void Prepare() {
            // Same as Prepare(Entity) but without an entity: WORLD_VIEW_PROJ, OBJECT_WORLD and
            // OBJECT_SKINNING entries are left at whatever they last held.
            SceneManager scene = SceneManager.Instance;
            EffectParameter param;
            foreach (KeyValuePair<EffectParameter, AutoParam> kvp in autoParams) {
                param = kvp.Key;
                AutoParam autoParam = kvp.Value;

                switch (autoParam) {
                    case AutoParam.CAMERA_VIEW: {
                        if (!CameraView) {
                            param.SetValue(scene.ActiveCamera.View);
                            CameraView = true;
                        }
                        break;
                    }
                    case AutoParam.CAMERA_VIEW_PROJ: {
                        if (!CameraViewProj) {
                            param.SetValue(scene.ActiveCamera.ViewProjection);
                            CameraViewProj = true;
                        }
                        break;
                    }
                    case AutoParam.CAMERA_PROJ: {
                        if (!CameraProj) {
                            param.SetValue(scene.ActiveCamera.Projection);
                            CameraProj = true;
                        }
                        break;
                    }
                    case AutoParam.CAMERA_WORLD: {
                        if (!CameraWorld) {
                            param.SetValue(scene.ActiveCamera.WorldPosition);
                            CameraWorld = true;
                        }
                        break;
                    }
                    case AutoParam.TIME: {
                        param.SetValue(SceneObject.TotalTimeSeconds);
                        break;
                    }
                    case AutoParam.SIN_TIME: {
                        param.SetValue((float)Math.Sin(SceneObject.TotalTimeSeconds));
                        break;
                    }
                    case AutoParam.COS_TIME: {
                        param.SetValue((float)Math.Cos(SceneObject.TotalTimeSeconds));
                        break;
                    }
                }
            }
        }
        #endregion

        /// <summary>Commit all std parameters.</summary>
        /// <param name="content"></param>
        public void CommitAllParameters(ContentLoader content) {
			// Every material key must exist in the current Effect, since the lookup result is used
			// without a null check. Each stored Value must be of the type its ParamType names, or
			// the cast throws.
			EffectParameter param;
			foreach(KeyValuePair<string, Material.Param> kvp in material.Parameters) {
                param = Effect.Parameters[kvp.Key]; 
                switch (kvp.Value.Type) {
					case Material.ParamType.FLOAT:
						param.SetValue((float)kvp.Value.Value);
						break;
					case Material.ParamType.VECTOR2:
						param.SetValue((Vector2)kvp.Value.Value);
						break;
					case Material.ParamType.VECTOR3:
						param.SetValue((Vector3)kvp.Value.Value);
						break;
					case Material.ParamType.VECTOR4:
						param.SetValue((Vector4)kvp.Value.Value);
						break;
					case Material.ParamType.MATRIX:
						param.SetValue((Matrix)kvp.Value.Value);
						break;
					case Material.ParamType.TEXTURE2D:
                        // An empty path leaves the texture parameter untouched; otherwise the load
                        // is tried up to 10 times, sleeping 1 ms after each exception.
                        if ((string)kvp.Value.Value != string.Empty) {
                            Texture2D texture = null;
                            for (int i = 0; i < 10; i++) {
                                try {
                                    texture = content.LoadTexture((string)kvp.Value.Value, resource);
                                    break;
                                } catch (Exception) {
                                    Thread.Sleep(1);
                                    continue;
                                }
                            }
                            if (texture == null) {
                                texture = FailTexture;
                            }
                            param.SetValue((Texture)texture);
                        }
                        break;
					case Material.ParamType.FLOAT_ARRAY:
						float[] floatArray = (float[])kvp.Value.Value;
						param.SetValue(floatArray);
						param.GetValueSingleArray(param.Elements.Count);
						break;
				}
			}
			// CommitChanges applies the values set above when they change while an effect pass is
			// already active, which plain SetValue calls do not do on their own.
			Effect.CommitChanges();
		}

		#region Serialization

        /// <summary>Serialisation</summary>
        /// <param name="bw"></param>
        public void Serialise(BinaryWriter bw) {
            // Layout: the material, an int count, then a string name and an int kind for each auto
            // parameter. DeSerialise(BinaryReader) reads back in exactly this order.
            material.Serialise(bw);
            
            bw.Write(autoParams.Count);
            foreach (KeyValuePair<EffectParameter, AutoParam> kvp in autoParams) {
                bw.Write(kvp.Key.Name);
                bw.Write((int)kvp.Value);
            }
        }

		/// <summary>Deserialisation</summary>
		/// <param name="br"></param>
		/// <returns></returns>
		public static Shader DeSerialise(BinaryReader br, ContentLoader content, GraphicsDevice device, string resourceGroup) {
			// Reads one shader record: the Material, then the auto-parameter table, then applies
			// the stored material values to the freshly loaded effect.
			Material mat = Material.DeSerialise(br, content);

			Shader shader = new Shader(mat, content, device, resourceGroup);

			int n = br.ReadInt32();
			for (int i = 0; i < n; i++) {
				string param = br.ReadString();
				EffectParameter effectParam = shader.Effect.Parameters[param];
				AutoParam autoParam = (AutoParam)br.ReadInt32();

				// Entries of kind NONE, or naming a parameter the effect lacks, are dropped; their
				// bytes are still read, so the stream stays aligned for the next record.
				if (autoParam != AutoParam.NONE && effectParam != null) shader.autoParams.Add(effectParam, autoParam);
			}

			// Material entries with no matching effect parameter are collected here and removed
			// after the loop, because removing keys while enumerating the dictionary would throw.
			List<string> removables = new List<string>();

			EffectParameter par;
			foreach (KeyValuePair<string, Material.Param> kvp in mat.Parameters) {
				par = shader.Effect.Parameters[kvp.Key];
				if (par == null) {
					removables.Add(kvp.Key);
					continue;
				}
				switch (kvp.Value.Type) {
					case Material.ParamType.FLOAT:
						par.SetValue((float)kvp.Value.Value);
						break;
					case Material.ParamType.VECTOR2:
						par.SetValue((Vector2)kvp.Value.Value);
						break;
					case Material.ParamType.VECTOR3:
						par.SetValue((Vector3)kvp.Value.Value);
						break;
					case Material.ParamType.VECTOR4:
						par.SetValue((Vector4)kvp.Value.Value);
						break;
					case Material.ParamType.MATRIX:
						par.SetValue((Matrix)kvp.Value.Value);
						break;
					case Material.ParamType.TEXTURE2D:
						if ((string)kvp.Value.Value != string.Empty) {
							// Unlike CommitAllParameters, this load has no retry and no
							// FailTexture fallback, so a load exception propagates to the caller.
							Texture2D texture = content.LoadTexture((string)kvp.Value.Value, resourceGroup); 
							par.SetValue((Texture)texture);
						}
						break;
					case Material.ParamType.FLOAT_ARRAY:
						float[] floatArray = (float[])kvp.Value.Value;
						par.SetValue(floatArray);
						par.GetValueSingleArray(par.Elements.Count);
						break;
				}
			}

			foreach(string removable in removables) {
				mat.Parameters.Remove(removable);
			}

			return shader;
		}

		/// <summary>Deserialisation</summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static Shader DeSerialise(byte[] data, ContentLoader content, GraphicsDevice device, string resourceGroup) {
			// Reads the same record as the BinaryReader overload: the material, a count, then a
			// name and a kind per entry. It does not filter NONE or missing parameters and does
			// not prune unmatched material entries.
			Material mat = Material.DeSerialise(data, content);

			Shader shader = new Shader(mat, content, device, resourceGroup);

			int n = BitConvert.BitToInt(data);
			for (int i = 0; i < n; i++) {
				string param = BitConvert.BitToString(data);
				EffectParameter effectParam = shader.Effect.Parameters[param];
				AutoParam autoParam = (AutoParam)BitConvert.BitToInt(data);

				shader.autoParams.Add(effectParam, autoParam);
			}

			EffectParameter par;
			foreach (KeyValuePair<string, Material.Param> kvp in mat.Parameters) {
				par = shader.Effect.Parameters[kvp.Key]; 
				switch (kvp.Value.Type) {
					case Material.ParamType.FLOAT:
						par.SetValue((float)kvp.Value.Value);
						break;
					case Material.ParamType.VECTOR2:
						par.SetValue((Vector2)kvp.Value.Value);
						break;
					case Material.ParamType.VECTOR3:
						par.SetValue((Vector3)kvp.Value.Value);
						break;
					case Material.ParamType.VECTOR4:
						par.SetValue((Vector4)kvp.Value.Value);
						break;
					case Material.ParamType.MATRIX:
						par.SetValue((Matrix)kvp.Value.Value);
						break;
					case Material.ParamType.TEXTURE2D:
						if ((string)kvp.Value.Value != string.Empty) {
							Texture2D texture = content.LoadTexture((string)kvp.Value.Value, resourceGroup);
							par.SetValue((Texture)texture);
						}
						break;
					case Material.ParamType.FLOAT_ARRAY:
						float[] floatArray = (float[])kvp.Value.Value;
						par.SetValue(floatArray);
						par.GetValueSingleArray(par.Elements.Count);
						break;
				}
			}

			return shader;
		}

        /// <summary>Deserialise_NEW</summary>
        /// <param name="resource"></param>
        /// <param name="content"></param>
        /// <param name="device"></param>
        /// <param name="resourceGroup"></param>
        /// <returns></returns>
        public static List<Shader> DeSerialise_NEW(string resource, ContentLoader content, GraphicsDevice device, string resourceGroup) {
            // Layout: a ulong version that must equal BIN_IMPORT_VERSION_MATERIAL (otherwise null
            // is returned), an int shader count, then that many records in the Serialise format.
            // The using block disposes the reader on return.
            using (BinaryReader br = MasterModelFile.GetResource(resource)) {
                ulong check = br.ReadUInt64();
                if (check != Model.BinVersion.BIN_IMPORT_VERSION_MATERIAL) return null;

                int shadersLength = br.ReadInt32();

                List<Shader> shaders = new List<Shader>(shadersLength);
                for (int i = 0; i < shadersLength; i++) {
                    shaders.Add(Shader.DeSerialise(br, content, device, resourceGroup));
                }
                return shaders;
            }
        }

        /// <summary>Returns a shader</summary>
        /// <param name="filename"></param>
        /// <param name="device"></param>
        /// <returns></returns>
        public static List<Shader> DeSerialise(string filename ,ContentLoader content, GraphicsDevice device, string resourceGroup) {
            // The whole file is read into memory and then parsed from a MemoryStream, using the
            // same version check and record layout as DeSerialise_NEW.
            FileStream stream = File.OpenRead(filename);
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);
            stream.Close();
            MemoryStream ms = new MemoryStream(bytes, false);
            BinaryReader br = new BinaryReader(ms);

            ulong check = br.ReadUInt64();
            if (check != Model.BinVersion.BIN_IMPORT_VERSION_MATERIAL) return null;

            int shadersLength = br.ReadInt32();

            List<Shader> shaders = new List<Shader>(shadersLength);
            for (int i = 0; i < shadersLength; i++) {
                shaders.Add(Shader.DeSerialise(br, content, device, resourceGroup));
            }
            return shaders;
        }

        #endregion
	}
}
