/*
 * Sets up and runs a two-texture compositing pass on the GPU. Init compiles a vertex and fragment
 * shader pair once. Each Draw then evaluates the opacity expression against timer and turns the
 * type name into an integer mode. It binds texture1 and texture2 to units 0 and 1, draws one quad
 * covering clip space and unbinds the shader. Init must run before Draw, because Draw uses the
 * shader that Init builds.
 */
using System;
using Tao.OpenGl;
using Talnetec.Glue;

namespace Talnetec.Effects
{

public class Blend : Effect
{
	/// <summary>
	/// Each fragment samples both textures at the same coordinate and picks a blend function by the
	/// integer blendmode. It then fades from the base colour toward the result by opacity. For
	/// example, with opacity 0.1 the output is 90% base and 10% result. In Overlay and HardLight, a
	/// luminance below 0.45 multiplies and above 0.55 screens. Between those, the two are mixed
	/// with weight (lum - 0.45) * 10, so a luminance of 0.5 gives an even mix.
	/// </summary>
	static string fragmentShader = @"
uniform sampler2D baseTex;
uniform sampler2D blendTex;
uniform float opacity; 
uniform float noiseScale; 
uniform int blendmode;

vec4 white = vec4(1.0, 1.0, 1.0, 1.0);
vec4 lumCoeff = vec4(0.2125, 0.7154, 0.0721, 0.0);

vec4 blendNormal( vec4 base, vec4 blend) {
return blend;
}

vec4 blendAverage( vec4 base, vec4 blend) {
return (base + blend) * 0.5;
}

vec4 blendDissolve( vec4 base, vec4 blend) {
float noise = ( noise1( vec2( gl_TexCoord[0] * noiseScale)) + 1.0) * 0.5;
return (noise < opacity) ? blend : base;
}

vec4 blendBehind(vec4 base, vec4 blend) {
return (base.a == 0.0) ? blend : base;
}

vec4 blendClear(vec4 base, vec4 blend) {
return vec4(blend.rgb, 0.0);
}

vec4 blendDarken(vec4 base, vec4 blend) {
return min(blend, base);
}

vec4 blendLighten(vec4 base, vec4 blend) {
return max(blend, base);
}

vec4 blendMultiply(vec4 base, vec4 blend) {
return blend * base;
}

vec4 blendScreen(vec4 base, vec4 blend) {
return white - ((white - blend) * (white - base));
}

vec4 blendColorBurn(vec4 base, vec4 blend) {
return white - (white - base) / blend;
}

vec4 blendColorDodge(vec4 base, vec4 blend) {
return base / (white - blend);
}

vec4 blendOverlay(vec4 base, vec4 blend) {
vec4 result; 

float lum = dot(base, lumCoeff);

if (lum < 0.45)
  result = 2.0 * blend * base;

else if (lum > 0.55)
  result = white - 2.0 * ((white - blend) * (white - base));

else {
  vec4 result1 = 2.0 * blend * base;
  vec4 result2 = white - 2.0 * ((white - blend) * (white - base));
  result = mix( result1, result2, (lum - 0.45) * 10.0);
}
return result;
}

vec4 blendSoftLight(vec4 base, vec4 blend) {
return 2.0 * base * blend + base * base - 2.0 * base * base * blend;
}

vec4 blendHardLight(vec4 base, vec4 blend) {

vec4 result; 

float lum = dot(blend, lumCoeff);

if (lum < 0.45)
  result = 2.0 * blend * base;

else if (lum > 0.55)
  result = white - 2.0 * ((white - blend) * (white - base));

else {
  vec4 result1 = 2.0 * blend * base;
  vec4 result2 = white - 2.0 * ((white - blend) * (white - base));
  result = mix( result1, result2, (lum - 0.45) * 10.0);
}
return result;
}

vec4 blendAdd(vec4 base, vec4 blend) {
return blend + base;
}

vec4 blendSubstract(vec4 base, vec4 blend) {
return blend - base;
}

vec4 blendDifference(vec4 base, vec4 blend) {
return abs(blend - base);
}

vec4 blendInverseDifference(vec4 base, vec4 blend) {
return white - abs(white - blend - base);
}

vec4 blendExclusion(vec4 base, vec4 blend) {
return base + blend - (2.0 * base * blend);
}

void main() {
vec4 base = texture2D(baseTex, gl_TexCoord[0].xy);
vec4 blend = texture2D(blendTex, gl_TexCoord[0].xy);

vec4 result;

if (blendmode == 0)
  result = blendNormal(base, blend);
else if (blendmode == 1)
  result = blendAverage(base, blend);
else if (blendmode == 2)
  result = blendDissolve(base, blend);
else if (blendmode == 3)
  result = blendBehind(base, blend);
else if (blendmode == 4)
  result = blendClear(base, blend);
else if (blendmode == 5)
  result = blendDarken(base, blend);
else if (blendmode == 6)
  result = blendLighten(base, blend);
else if (blendmode == 7)
  result = blendMultiply(base, blend);
else if (blendmode == 8)
  result = blendScreen(base, blend);
else if (blendmode == 9)
  result = blendColorBurn(base, blend);
else if (blendmode == 10)
  result = blendColorDodge(base, blend);
else if (blendmode == 11)
  result = blendOverlay(base, blend);
else if (blendmode == 12)
  result = blendSoftLight(base, blend);
else if (blendmode == 13)
  result = blendHardLight(base, blend);
else if (blendmode == 14)
  result = blendAdd(base, blend);
else if (blendmode == 15)
  result = blendSubstract(base, blend);
else if (blendmode == 16)
  result = blendDifference(base, blend);
else if (blendmode == 17)
  result = blendInverseDifference(base, blend);
else if (blendmode == 18)
  result = blendExclusion(base, blend);
else
  result = vec4(0.0, 1.0, 0.0, 1.0); 
  
gl_FragColor = mix(base, result, opacity);
}";

	/// <summary>
	/// sign() snaps each vertex to a clip-space corner. The texture coordinate is then (pos + 1) /
	/// 2, so corner (-1,-1) maps to (0,0) and (1,1) maps to (1,1), before texture matrix 0 is
	/// applied.
	/// </summary>
	static string vertexShader = @"
			void main(void) {
				gl_Position = vec4( gl_Vertex.xy, 0.0, 1.0 );
				gl_Position = sign( gl_Position );

				vec4 tc;
				tc.zw = vec2(0,0);
				tc.xy = (vec2( gl_Position.x, gl_Position.y ) + vec2( 1.0 ) ) / vec2( 2.0 );
				tc = gl_TextureMatrix[0] * tc;
				gl_TexCoord[0].xy = tc.xy;
			}
			";

	/// <summary>
	/// texture1 is sampled as baseTex on unit 0 and texture2 as blendTex on unit 1.
	/// </summary>
	[Parameter]
	public Texture texture1;
	[Parameter]
	public Texture texture2;
	
	/// <summary>
	/// Evaluated on every Draw and sent as the shader's mix weight toward the blended result.
	/// </summary>
	[Parameter]
	public Parser opacity = new Parser("0.1");
	/// <summary>
	/// Passed into the opacity expression as its variable 0 before each evaluation.
	/// </summary>
	[Parameter]
	public float timer;
	
	[Parameter(Strings=new string[] 
				{"Normal","Average",
				 "Dissolve","Behind", 
			  	 "Clear","Darken",
				 "Lighten","Multiply",
				 "Screen","ColorBurn",
				 "ColorDodge","Overlay",
				 "SoftLight","HardLight",
				 "Add","Substract",
				 "Difference","InverseDifference",
				 "Exclusion"})]
	public string type = "Normal";
	
	/// <summary>
	/// Created and built in Init, then bound and fed uniforms in Draw.
	/// </summary>
	Shader shader;
	
	/// <summary>
	/// The position of each name here is the integer sent as blendmode, so this order must match
	/// the branches in the fragment shader's main. For example, "Multiply" is index 7.
	/// </summary>
	private string[] types = new string[]
	  {"Normal","Average",
				 "Dissolve","Behind", 
			  	 "Clear","Darken",
				 "Lighten","Multiply",
				 "Screen","ColorBurn",
				 "ColorDodge","Overlay",
				 "SoftLight","HardLight",
				 "Add","Substract",
				 "Difference","InverseDifference",
				 "Exclusion"};
	
	public override void Init()
	{
		shader = new Shader("blender");
		shader.SetVertexByString(vertexShader);
		shader.SetFragmentByString(fragmentShader);
		shader.Build();
	}
	
	/// <summary>
	/// Always returns 0.
	/// </summary>
	public override object Draw ()
	{	
		opacity.SetVar(0, timer);
		
		Gl.glPushMatrix();	
		Gl.glLoadIdentity();
		shader.Bind();
		
		shader.SetUniform("opacity", opacity.Calculate());
		bool found = false;
		// Stops at the first exact, case-sensitive match and sends its index as blendmode.
		for (int i = 0; i < (types.Length) && !found; i++)
		{
			if (type == types[i])
			{
				shader.SetUniform("blendmode", i);
				found = true;
			}
		}
		// Any type name not in types makes Draw throw before the textures are bound or anything is
		// drawn.
		if (!found)
		{
			throw new Exception("ranzige turk! je kan niet ["+type+"] doen als type");
		}
		
		// Each sampler uniform is set to a texture unit number, and the matching texture is bound
		// to that same unit.
		shader.SetUniform ("baseTex", 0);
		texture1.Bind (0);
		shader.SetUniform ("blendTex", 1);
		texture2.Bind (1);
		
		Gl.glMatrixMode (Gl.GL_MODELVIEW);
		Gl.glLoadIdentity();
		// The quad's corners (-1,-1) to (1,1) fill clip space because the vertex shader uses
		// positions without any matrix.
		Gl.glBegin (Gl.GL_QUADS);
		Gl.glMultiTexCoord2dARB (Gl.GL_TEXTURE0, 0, 1);
		Gl.glVertex2d (-1, -1);
		
		Gl.glMultiTexCoord2dARB (Gl.GL_TEXTURE0, 1, 1);
		Gl.glVertex2d (1, -1);
		
		Gl.glMultiTexCoord2dARB (Gl.GL_TEXTURE0, 1, 0);
		Gl.glVertex2d (1, 1);

		Gl.glMultiTexCoord2dARB (Gl.GL_TEXTURE0, 0, 0);
		Gl.glVertex2d (-1, 1);
		Gl.glEnd();

		Gl.glPopMatrix();
		// Unbinds the shader, so later drawing does not run through the blend program.
		Shader.UnBind();
		
		return 0;
	}
}

}
