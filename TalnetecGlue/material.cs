/*
 * Names a material, holds diffuse and lightmap textures, and binds them to texture units 0 and 1.
 */
using System;
using Tao.OpenGl;

namespace Talnetec.Glue {
    [Serializable]
    public sealed class Material {
        public string Name;
        /// <summary>
        /// The textures are not serialized, so a deserialized material has null textures and Bind
        /// skips them.
        /// </summary>
        [NonSerialized]
        public Texture Diffuse;
        [NonSerialized]
        public Texture Lightmap;

        public Material(string name) {
            this.Name = name;
        }

        public Material() {
        }

        public void Bind() {
            Gl.glActiveTextureARB(Gl.GL_TEXTURE0_ARB);
            if (Diffuse != null) Diffuse.Bind();
            Gl.glActiveTextureARB(Gl.GL_TEXTURE1_ARB);
            if (Lightmap != null) Lightmap.Bind();
        }

        public void UnBind() {
        }
        public void SetShader(Shader shader) {
        }
    }
	public class MaterialManager : Manager<Material> {
	}
}
