/*
 * Reads the timeline XML, where every child of a script element must be shaders, effects, include,
 * module or textures; anything else throws. Shaders, textures and materials are registered in the
 * matching Manager. Effects are created by type name through the EffectManager and given their
 * time span, material, render target and parameters. Each is then initialised and appended to
 * Effects in document order, which is also its draw order within its group. Elements are handled
 * in order, so a texture must be registered before an effect names it, since the lookup happens as
 * the effect is read. An effect type must come from a module listed earlier or one already loaded
 * from the effects directory. Includes load further files, relative to DataDir, at the point where
 * they appear.
 */
using System;
using System.Xml;

using Tao.OpenGl;

using Talnetec.Glue;
using Talnetec.Glue.Logging;

using Console = Talnetec.Glue.Logging.Console;

namespace Talnetec.Main
{
	/// <summary>
	/// Scripts are sewed together as plugins and beatsamples on a timeline
	/// </summary>
	
	sealed class Script
	{
		Console console;
		public EffectManager effectManager;

		// -----------------------------------------------------
		/// <summary>
		/// Constructor
		/// </summary>
		public Script()
		{
			console = new Console();
			// Main replaces this manager with Core.EffectManager before loading; otherwise effects
			// and modules would go into a manager that Core does not draw.
			effectManager = new EffectManager();
		}

		public void LoadXml(string filename){
			XmlDocument doc = new XmlDocument();
			doc.Load(filename);

			Load(doc.SelectNodes("//script/*"));
		}

		//---------------------------------------------------
		/// <summary> Load all stuffz, with an XMLNodeList :) </summary>
		public void Load(XmlNodeList nodeList){
			foreach(XmlNode node in nodeList){
				switch(node.Name){
					case "shaders":
						foreach(XmlNode shaderNode in node.ChildNodes){
							// Inside these groups, children with other names, including comments,
							// are skipped, while unknown top-level elements throw.
							if(shaderNode.Name != "shader") continue;
							// GetNamedItem returns null for a missing attribute, so a shader
							// without name, vertex or fragment throws NullReferenceException.
							Shader shader = new Shader(shaderNode.Attributes.GetNamedItem("name").InnerText);
							
							shader.SetVertex(shaderNode.Attributes.GetNamedItem("vertex").InnerText);
							shader.SetFragment(shaderNode.Attributes.GetNamedItem("fragment").InnerText);
							shader.Build();
							
							Manager<Shader>.Add(shader.Name, shader);
						}
						break;
					case "effects":
						foreach(XmlNode effectNode in node.ChildNodes){
							if(effectNode.Name != "effect") continue;

							console.WriteLine(effectNode.Name);
							Effect effect = LoadEffect(effectNode);
							console.WriteLine("(effect) adding effect : "+effect.Name);
							console.WriteLine("(effect) adding effect : "+effect);
							// Init runs only after LoadEffect has set the name, times, material,
							// target and parameters.
							effect.Init();
							effectManager.Effects.Add(effect);
						}
						break;
					case "include":
						LoadInclude(node.ChildNodes);
						break;
					case "module":
						// module plugins
						LoadModule(node.ChildNodes);
						break;
					case "textures":
						// textures
						foreach(XmlNode textureNode in node.ChildNodes){
							if(textureNode.Name != "texture") continue;
							LoadTexture(textureNode);
						}
						break;
					default:
						throw new Exception("unknown element : "+node.Name+" = "+node.InnerText);
				}
			}
		}

		public void LoadModule(XmlNodeList nodeList){
			foreach(XmlNode node in nodeList){
				switch(node.Name){
					case "filename":
						effectManager.LoadModule(node.InnerText);
						break;
					default:
						throw new Exception("(loadmodule) unknown element : "+node.Name+" = "+node.InnerText);
				}
			}
		}

		public void LoadInclude(XmlNodeList nodeList){
			foreach(XmlNode node in nodeList){
				switch(node.Name){
					case "filename":
						// Included files go through LoadXml, so they may contain any top-level
						// element, including further includes.
						LoadXml(Configuration.DataDir+node.InnerText);
						break;
					default:
						throw new Exception("(loadnclude) unknown element : "+node.Name+" = "+node.InnerText);
				}
			}
		}

		/// <summary>
		/// Requires name and shader attributes. Parameter children are accepted but not applied,
		/// and any other child throws.
		/// </summary>
		public Material LoadMaterial(XmlNode nodeList){
			string name = nodeList.Attributes.GetNamedItem("name").InnerText;
			string shaderName = nodeList.Attributes.GetNamedItem("shader").InnerText;

			Material material = new Material(name);

			foreach(XmlNode node in nodeList.ChildNodes){
				switch(node.Name){
					case "parameter":
						break;

					default:
						throw new Exception("(loadMaterial) unknown element (outer) : "+node.Name+" = "+node.InnerText);
				}
			}
			Manager<Material>.Set(material.Name, material);

			return material;
		}
		
		public Effect LoadEffect(XmlNode nodeList){
			Effect effect = effectManager.CreateEffect(nodeList.Attributes.GetNamedItem("type").InnerText);
			System.Diagnostics.Debug.Assert(effect != null, "plugin \""+nodeList.InnerText+"\" not found");
			effect.Name = nodeList.Attributes.GetNamedItem("name").InnerText;
			
			console.WriteLine("loading effect :"+effect.Name);
			
			// Times are seconds as floats, parsed with the current culture that Main set to
			// invariant, so "12.5" is 12.5 s.
			effect.Start = TimeSpan.FromSeconds(Convert.ToSingle(nodeList.Attributes.GetNamedItem("start").InnerText));
			effect.Stop = TimeSpan.FromSeconds(Convert.ToSingle(nodeList.Attributes.GetNamedItem("stop").InnerText));
			
			foreach(XmlNode node in nodeList.ChildNodes){
				console.WriteLine("doing script node : "+node.Name);
				switch(node.Name){
					case "material":
						effect.Material = LoadMaterial(node);
						break;
						
					// rendertarget
					case "rendertarget":
						string textureName = node.Attributes.GetNamedItem("texture").InnerText;
						// The texture is looked up now, so it must already be registered by an
						// earlier textures element.
						effect.RenderTarget = Manager<Texture>.Get(textureName);
						break;
						
					case "parameter":
						effect.LoadParameter(node);
						break;
					
					// ignorantized XML comments rock!
					case "#comment":
						console.WriteLine("script comment : "+node.InnerText);
						break;
						
					default:
						throw new Exception("(loadEffect) unknown element (outer) : "+node.Name+" = "+node.InnerText);
				}
			}
			
			return effect;
		}

		public Texture LoadTexture(XmlNode rootNode){
			Texture texture = new Texture();
			console.WriteLine("Loading texture");

			texture.Name = rootNode.Attributes.GetNamedItem("name").InnerText;

			foreach(XmlNode node in rootNode.ChildNodes){
				switch(node.Name){
					// resize-filter is accepted but has no effect.
					case "resize-filter":
					case "#comment":
						break;

					case "filename":
						// The file name is relative to DataDir.
						texture.Load(Configuration.DataDir+node.InnerText);
						break;

					case "clamp":
						texture.SetClampToEdge();
						break;

					case "size":
						texture.Width = int.Parse(node.Attributes.GetNamedItem("width").InnerText);
						texture.Height = int.Parse(node.Attributes.GetNamedItem("height").InnerText);
						break;

					default:
						throw new Exception("(loadTexture) unknown element : "+node.Name+" = "+node.InnerText);
				}
			}
			Manager<Texture>.Add(texture.Name, texture);
			return texture;
		}
		
		//---------------------------------------------------
		/// <summary>
		/// returns string that represents the complete scriptlines
		/// </summary>
		public override string ToString()
		{
			return effectManager.ToString();
		}
	}
}
