/*
 * Reads a scene description from an XML file, optionally gzip-compressed, into a new Scene held in
 * the scene field, which the private loaders fill in. Load runs them in a fixed order: materials
 * first, since meshes and faces look materials up by name, then geometry, then target paths, then
 * target cameras, which look targets up by name. Positions and local matrices pass through
 * AxisConvertMatrix, and keyframe times are divided by fps. The position field is a breadcrumb
 * prefix for log and exception text, which loadMatrix and loadGeometry extend and then restore.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Xml;

using Talnetec.Glue;
using Talnetec.Glue.Math3d;
using Talnetec.Glue.Mesh;
using System.Collections.Generic;

namespace Talnetec.Mesh.Loader
{


	public class Loader_xml
	{
		/// <summary>
		/// Prefix joined to file names in Load and in loadMaterial; it must end with a separator,
		/// because it is concatenated directly.
		/// </summary>
		public string DataDir = "./";
		private const float fps = 25.0f;
                // from 3ds to opengl axis
		private Matrix AxisConvertMatrix;
		/// <summary>
		/// Every loader writes its progress through this console.
		/// </summary>
		private Talnetec.Glue.Logging.Console console;
		private string position;
		/// <summary>
		/// Created by Load; the private loaders assume Load has already set it.
		/// </summary>
		private Scene scene;


		public Loader_xml()
		{
			AxisConvertMatrix = new Matrix();
			AxisConvertMatrix.Load3dsToOpenGL();
			console = new Talnetec.Glue.Logging.Console();
		}

		// load an standard matrix
		private Matrix loadMatrix ( XmlNode root )
		{
			// Saving and restoring the breadcrumb keeps repeated calls from piling up "
			// loadMatrix() >" suffixes.
			string savePosition = position;
			position += " loadMatrix() >";
			if ( root.Name != "Matrix" ){
				throw new Exception ( position + "attempting to load a non matrix xml node as a matrix" );
			}

			Matrix m = new Matrix();
			int rows = 0;
			// Each Row fills one row index with x, y and z, in document order; the Transpose
			// afterwards turns those rows into columns.
			foreach( XmlNode childNode in root.SelectNodes("./Row")){
				console.WriteLine( position + "| " + childNode.Name );
				m[rows,0] = float.Parse(childNode.Attributes["x"].Value);
				m[rows,1] = float.Parse(childNode.Attributes["y"].Value);
				m[rows,2] = float.Parse(childNode.Attributes["z"].Value);
				rows += 1;
			}
			m.Transpose();
			console.WriteLine ( m.ToString() );
			position = savePosition;
			return m;
		}

		private Quaternion loadQuaternion ( XmlNode node )
		{
			float qx = float.Parse ( node.Attributes["x"].Value );
			float qy = float.Parse ( node.Attributes["y"].Value );
			float qz = float.Parse ( node.Attributes["z"].Value );
			float qw = float.Parse ( node.Attributes["w"].Value );
			return new Quaternion ( qx,qy,qz,qw );
		}

		private Vertex loadPosition ( XmlNode node )
		{
			float x = float.Parse ( node.Attributes["x"].Value );
			float y = float.Parse ( node.Attributes["y"].Value );
			float z = float.Parse ( node.Attributes["z"].Value );
			return new Vertex ( x,y,z );
		}

		/// <summary>
		/// Returns each target name mapped to its animated positions in key order, ignoring key
		/// times. Each key goes through the target's own matrix times AxisConvertMatrix, while the
		/// static position uses AxisConvertMatrix alone. A repeated name keeps the last entry.
		/// </summary>
		private Dictionary<string, List<Vertex> > loadTarget( XmlNodeList root)
		{
			Dictionary < string,List<Vertex > > t = new Dictionary<string, List<Vertex>>();
			foreach ( XmlNode node in root ){
				string tname = node.Attributes["name"].Value;
				XmlNode Position = node.SelectSingleNode("Position");
				Vertex tp = this.AxisConvertMatrix * this.loadPosition( Position );
				Matrix axis = loadMatrix ( node.SelectSingleNode("./Matrix") ) * AxisConvertMatrix;
				List<Vertex> animatedPos = new List<Glue.Math3d.Vertex>();
				foreach ( XmlNode animNode in Position.SelectNodes("Anim/Position_XYZ/Key")){
					Vertex a = this.loadPosition ( animNode );
					a = axis * a;
					animatedPos.Add( a );
				}
				// A target without keys still yields one position, so cameras always get at least
				// one look-at point.
				if ( animatedPos.Count < 1){
					animatedPos.Add( tp );
				}
				t[tname] = animatedPos;
			}
			return t;

		}

		/// <summary>
		/// Adds position keys as read, with no axis conversion; a node with no keys gets a single
		/// origin key at time 0.
		/// </summary>
		private void loadPositions ( Keyframer k,  XmlNode node )
		{
			int num = 0;
			foreach ( XmlNode child in node.SelectNodes("Position/Anim/Position_XYZ/Key")){
				string time = child.Attributes["time"].Value;
				// The last character of the time text is dropped before parsing, so "75x" becomes
				// 75 and then 75 / 25 = 3.0; an empty time string makes Substring throw.
				time = time.Substring(0, time.Length - 1);
				k.AddPosition( float.Parse( time)/fps, this.loadPosition( child ) );
				num +=1;
			}
			if ( num == 0 ){
				k.AddPosition( 0.0f, new Vertex(0,0,0));
			}
		}

		private void loadRotations ( Keyframer k, XmlNode node )
		{
			int num = 0;
			foreach ( XmlNode child in node.SelectNodes("Rotation/Anim/Quats/Key")){
				string time = child.Attributes["time"].Value;
				time = time.Substring(0,time.Length - 1);
				Quaternion q = this.loadQuaternion ( child );
				// W is negated on every loaded key; the fallback key below is added as
				// constructed.
				q.W = -q.W;
				k.AddRotation( float.Parse( time )/fps, q );
				num += 1;
			}
			if ( num == 0 ){
				k.AddRotation( 0.0f, new Quaternion());
			}
		}

		private void loadRoll ( Keyframer k, XmlNode node )
		{
			int num = 0;
			foreach ( XmlNode child in node.SelectNodes("Roll/Anim/Bezier_XYZ/Key")){
				string time = child.Attributes["time"].Value;
				time = time.Substring(0, time.Length - 1);
				float v = float.Parse( child.Attributes["v"].Value );
				k.AddRoll( float.Parse ( time ) / fps, v );
				num += 1;
			}
			if ( num == 0 ){
				k.AddRoll( 0.0f, 0.0f );
			}
		}

		/// <summary>
		/// Scale keys reuse loadPosition for their x, y and z; with no keys the scale defaults to
		/// (1,1,1) at time 0.
		/// </summary>
		private void loadScale ( Keyframer k, XmlNode node )
		{
			int num = 0;
			foreach ( XmlNode child in node.SelectNodes("Scale/Anim/Bezier_Scale/Key")){
				string time = child.Attributes["time"].Value;
				time = time.Substring(0, time.Length - 1);
				k.AddScale( float.Parse ( time ) / fps, this.loadPosition( child ) );
				num += 1;
			}
			if ( num == 0 ){
				k.AddScale( 0.0f, new Vertex(1,1,1));
			}
		}

		/// <summary>
		/// Builds one Camera per TargetCamera node and stores it in scene.Cameras under its name,
		/// so a repeated name replaces the earlier camera.
		/// </summary>
		private void loadCamera ( XmlNodeList root, Dictionary<string, List<Vertex>> targets)
		{
			foreach( XmlNode node in root ){
			Camera c = new Camera();
			string name = node.Attributes["name"].Value;
			Matrix localAxis = loadMatrix( node.SelectSingleNode("./Matrix") ) * AxisConvertMatrix;

			c.ClipNear = Single.Parse( node.Attributes["nearClip"].Value );
			c.ClipFar = Single.Parse( node.Attributes["farClip"].Value );
			c.Fov = Single.Parse ( node.Attributes["fov"].Value );
			string targetName =node.SelectSingleNode("Target").Attributes["name"].Value ;
			// A Target name absent from the targets map throws KeyNotFoundException.
			List<Vertex> target = targets [ targetName ];
			int num = 0;
				// Look-at keys are placed at whole-number times 0, 1, 2 and so on, not divided by
				// fps, so a target with three positions gives keys at 0, 1 and 2.
				foreach ( Vertex tv in target){
				c.Path.AddLookat( (float)num, tv);
				num += 1;
			}
			// The static position uses only AxisConvertMatrix, while the key positions below are
			// multiplied by the camera's localAxis, which also includes that conversion.
			c.Position = AxisConvertMatrix * loadPosition( node.SelectSingleNode("Position") );
			num = 0;
		  Keyframer k =	c.Path;
			foreach ( XmlNode child in node.SelectNodes("Position/Anim/Position_XYZ/Key")){
				string time = child.Attributes["time"].Value;
				time = time.Substring(0, time.Length - 1);

				k.AddPosition( float.Parse( time)/fps, localAxis * this.loadPosition( child ) );
				num +=1;
			}
			if ( num == 0 ){
				k.AddPosition( 0.0f, c.Position );
			}


			loadRoll( c.Path, node );
			loadRotations( c.Path, node );
			// Any child of Fog, even one with an unknown name, turns fog on.
			foreach ( XmlNode fogNode in node.SelectNodes("Fog/*")){
				c.FogEnabled = true;
					switch ( fogNode.Name){
					case "Color":
					c.FogColor[0] = Convert.ToSingle( fogNode.Attributes["r"].Value);
					c.FogColor[1] = Convert.ToSingle( fogNode.Attributes["g"].Value );
					c.FogColor[2] = Convert.ToSingle( fogNode.Attributes["b"].Value );
					
						break;
					case "Exponential":
					c.FogExponential = Convert.ToInt32( fogNode.Attributes["value"].Value );
						break;
					case "Near":
					// Near and Far are percentages of the clip distances; with nearClip 10 and
					// Near 50, FogNear is 10 * 50 / 100 = 5.
					c.FogNear = c.ClipNear * Convert.ToSingle( fogNode.Attributes["value"].Value) / 100.0f;
						break;
					case "Far":
					c.FogFar = c.ClipFar * Convert.ToSingle( fogNode.Attributes["value"].Value) / 100.0f;
						break;
					}
			}
			scene.Cameras[name] = c;
			}
		}

		private void loadMaterial ( XmlNode root )
		{
			Material m = new Material();
			m.Name = root.Attributes["name"].Value;
			foreach ( XmlNode node in root.SelectNodes("./texturemap") ){
				string slot = node.Attributes["slot"].Value;
				string filename = node.Attributes["file"].Value;
				// The texture is keyed by filename followed by DataDir, but loaded from DataDir
				// followed by filename.
				Texture texture = TextureManager.LoadTexture(filename+DataDir, DataDir + filename );

				switch ( slot ){
				case "diffuse" :
					m.Diffuse = texture;
					break;
				case "lightmap" :
					m.Lightmap = texture;
					break;
				default:
					// Only the diffuse and lightmap slots are accepted; any other slot aborts the
					// whole load.
					throw new Exception( "mat6erial suxors : "+slot );
				}
			}
			scene.Materials.Add ( m.Name, m );
		}

		private void loadMaterials ( XmlNode root )
		{
			foreach ( XmlNode node in root.SelectNodes("./Shader") ){
				this.loadMaterial ( node );
			}
		}



		private void loadGeometry ( XmlNode root ){
			string savePosition = position;
			position += " Geometry >";

			foreach ( XmlNode childNode in root.SelectNodes ( "./Object3d" ) )
			{
			// The mesh receives the scene's material table, so Materials must already be loaded.
			Talnetec.Glue.Mesh.Mesh mesh = new Talnetec.Glue.Mesh.Mesh( scene.Materials );
			console.WriteLine( "attempting to load :" + childNode.Attributes["name"].Value);
			mesh.LocalAxis = loadMatrix ( childNode.SelectSingleNode("./Matrix") ) * AxisConvertMatrix;

			// Vertices are appended in document order; faces later subtract 1 from their ids to
			// index into this list, so ids are expected to be 1-based and in sequence.
			foreach ( XmlNode vertexNode in childNode.SelectNodes ( "./Vertices/Vertex" ) )
			{
				int id = int.Parse( vertexNode.Attributes["id"].Value );
				Vertex v = loadPosition( vertexNode );
				mesh.Vertices.Add( v );
				Vertex normal = new Vertex();
				normal.X = float.Parse( vertexNode.Attributes["nx"].Value);
				normal.Y = float.Parse( vertexNode.Attributes["ny"].Value);
				normal.Z = float.Parse( vertexNode.Attributes["nz"].Value);
			}
			foreach ( XmlNode texChannelNode in childNode.SelectNodes ( "./TexVertices" ) ){
				int channel = Int32.Parse( texChannelNode.Attributes["channel"].Value);
				// Insert puts the list at the channel's index; a channel greater than the current
				// count throws, so channels must appear as 0, 1 and so on.
				mesh.Textures.Insert( channel, new List<TextureCoordinate>());
				foreach ( XmlNode texNode in texChannelNode.SelectNodes("./TexVertex")){
					int index = int.Parse(texNode.Attributes["id"].Value);
					TextureCoordinate tex = new TextureCoordinate();
					tex.U = float.Parse( texNode.Attributes["u"].Value);
					// V is flipped, so 0.25 is stored as 0.75.
					tex.V = 1-float.Parse( texNode.Attributes["v"].Value);
					float.Parse( texNode.Attributes["w"].Value);
					mesh.Textures[channel].Add ( tex );
				}
			}
			foreach ( XmlNode faceNode in childNode.SelectNodes ( "./Faces/Face" ) )
			{
				Face f = new Face();
				string mat = faceNode.Attributes["material"].Value;
				// A face naming a material absent from scene.Materials fails on this lookup.
				f.Material = scene.Materials[mat];
				foreach ( XmlNode faceElementNode in faceNode.ChildNodes ){
					// The counter restarts for each child element, so the TexVertIndices entries
					// line up with the VertIndices entries by position.
					int num = 0;
					switch ( faceElementNode.Name ){
					case "Normal":
					break;
					case "VertIndices":
						 num = 0;
						foreach ( XmlNode vertNode in faceElementNode.ChildNodes){
							 VertexIndex vi = new VertexIndex();
							vi.Vertex = int.Parse( vertNode.Attributes["id"].Value )-1;
							f[num] = vi;
							num += 1;
						}
						 
						break;
					case "TexVertIndices":
						// first get channel
						 num = 0;
						int channel = Int32.Parse( faceElementNode.Attributes["channel"].Value);
							foreach ( XmlNode texNode in faceElementNode.ChildNodes){
							// f[num] must already hold the VertexIndex set by a preceding
							// VertIndices element; the 1-based texture id is stored zero-based at
							// the channel's index.
							f[num].UV.Insert(channel, int.Parse(texNode.Attributes["id"].Value )-1);
							num += 1;
							
						}
						break;
					default:
						// Any face child other than Normal, VertIndices or TexVertIndices aborts
						// the load.
						throw new Exception ( "hsd : unknwon faceelement " + faceElementNode.Name );
					}

				}
				mesh.Faces.Add ( f );
			}

			// The animation tracks are filled from the Object3d node itself, after its geometry,
			// and the display list is built before the mesh joins the scene.
			loadPositions( mesh.Animation, childNode ) ;
			loadRotations( mesh.Animation , childNode ) ;
			loadRoll( mesh.Animation,childNode ) ;
			loadScale( mesh.Animation,childNode ) ;
			mesh.MakeDisplayList();
			scene.Meshes.Add (mesh);
			}
			position = savePosition;
		}

		public Scene Load(string filename )
		{
			scene = new Scene();
			XmlDocument doc;
			// check incomming filename
				console.WriteLine( Path.GetExtension(filename));
			switch ( Path.GetExtension(filename)){
			case ".gz":
				// Compressed files are opened below Configuration.DataDir plus DataDir; other
				// files only below DataDir.
				Stream fileStream = new FileStream ( Configuration.DataDir + DataDir + filename, FileMode.Open);
				GZipStream gzf = new GZipStream(fileStream, CompressionMode.Decompress,false);

				doc = new XmlDocument();
				doc.Load ( gzf );
				// The GZipStream was created with leaveOpen false, so closing it also closes
				// fileStream.
				gzf.Close();
				break;
			default:
				Stream fs = new FileStream ( DataDir + filename,FileMode.Open);
				doc = new XmlDocument();
				doc.Load ( fs);
				fs.Close();
				break;
			}
			// Materials must load before Geometry, and Targets before Cameras, for the name
			// lookups to succeed.
			XmlNodeList nodeList = doc.SelectNodes("/Scene/Materials");
			foreach ( XmlNode node in nodeList ){
				this.loadMaterials( node );
			}
			nodeList = doc.SelectNodes("/Scene/Geometry");
			foreach ( XmlNode node in nodeList){
				this.loadGeometry ( node );
			}
			console.WriteLine( "einde van de geometrie");
			nodeList = doc.SelectNodes("/Scene/Targets/Target");
			Dictionary<string,List<Vertex>> targets = loadTarget ( nodeList );
			console.WriteLine ("en dan nu de targets");
			foreach ( KeyValuePair<string,List<Vertex>> t in targets ){
				console.WriteLine("bezig met");
				console.WriteLine(t.Key);
				foreach ( Vertex v in t.Value){
					console.WriteLine( v.ToString() );
				}
			}
			// Only TargetCamera nodes are read, and each must name a target found above.
			nodeList = doc.SelectNodes("/Scene/Cameras/TargetCamera");
			this.loadCamera ( nodeList, targets );

			return scene;
		}

	}
}
