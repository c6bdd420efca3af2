/*
 * Parses the XML scene format into a Scene by walking an XmlReader forward-only, handing each
 * recognised element to a loader method through ReadSubtree and then calling Skip to step past it.
 * Load builds the axis-conversion matrix and a fresh Scene and picks gzip decompression by file
 * extension. loadXmlScene passes the Scene root to loadScene, which sends each child section to
 * the geometry, material, target or camera loader. Document order matters: faces look up materials
 * by name, and targets are matched to cameras recorded earlier in cameraTargetsLook. Keyframe
 * times are converted from frames to seconds through fps, and unknown nodes are logged and
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml;
using Talnetec.Glue;
using Talnetec.Glue.Math3d;
using Talnetec.Glue.Mesh;
using System.Diagnostics;
using Scene = Talnetec.Glue.Mesh.Scene;

namespace Talnetec.Mesh.Loader
{
    public class SaxLoader
    {
        /// <summary>
        /// Key times in the file are frame numbers, and each loader divides them by this rate, so a
        /// key at frame 50 lands at 50 / 25 = 2 seconds.
        /// </summary>
        const float fps = 25;

        /// <summary>
        /// loadCameras fills this with each camera's Target name, and loadTargets reads it to send
        /// look-at keys to the right camera path, so the Cameras section must be read before
        /// Targets.
        /// </summary>
        private Dictionary<Camera, String> cameraTargetsLook = new Dictionary<Camera, String>();

        /// <summary>
        /// Rebuilt by every Load call; object, target and camera matrices are right-multiplied by
        /// it, and static camera positions and animated target positions are transformed by it.
        /// </summary>
        private Matrix AxisConvertMatrix;

        /// <summary>
        /// Set from the Scene element's version attribute; a value other than the expected 12 only
        /// produces a console warning and a debug assertion.
        /// </summary>
        int version;

        /// <summary>
        /// Prefix for the scene file and every texture file. It is concatenated directly, so it
        /// needs a trailing separator.
        /// </summary>
        public string DataDir = "./";

        /// <summary>
        /// The scene under construction; the loader methods add meshes, materials and cameras to
        /// it, and Load returns it.
        /// </summary>
        public Scene scene;
        /// <summary>
        /// Opens the file relative to DataDir, parses it and returns the filled Scene; a missing
        /// file throws from FileStream before any parsing starts.
        /// </summary>
        public Scene Load(string fn)
        {

            AxisConvertMatrix = new Matrix();
            AxisConvertMatrix.Load3dsToOpenGL();

            scene = new Scene();
            cameraTargetsLook.Clear();

            XmlReaderSettings settings = new XmlReaderSettings();
            // Whitespace and comments are dropped, so Read lands on element nodes and the
            // Name-based switches see element names.
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;

            Stream inputstream = new FileStream(DataDir + fn, FileMode.Open);

            // Only the last extension counts and the match is case-sensitive, so scene.xml.gz is
            // read through GZipStream, while anything else, .xml included, is parsed as plain XML.
            string ext = Path.GetExtension(fn);
            switch (ext)
            {
                case ".gz":
                    GZipStream gz = new GZipStream(inputstream, CompressionMode.Decompress);
                    XmlReader r1 = XmlReader.Create(gz, settings);
                    loadXmlScene(r1);
                    r1.Close();
                    break;
                default:
                    XmlReader r2 = XmlReader.Create(inputstream, settings);
                    loadXmlScene(r2);
                    r2.Close();
                    break;
            }
            // XmlReaderSettings leaves CloseInput false, so closing the reader leaves the file
            // stream open; this explicit close releases it.
            inputstream.Close();

            return scene;

        }

        /// <summary>
        /// Debug helper that prints the reader's current node indented by its depth; every skipped
        /// element or attribute is reported through it.
        /// </summary>
        void info(XmlReader r)
        {

            infop(r);
            Console.WriteLine();

        }

        void infop(XmlReader r)
        {

            for (int i = 0; i < r.Depth; ++i)
                Console.Write(" ");
            Console.Write(r.NodeType + " : " + r.Name);
        }

        /// <summary>
        /// True only on the closing tag of the named element. Each loader's while loop stops on
        /// this, so every branch inside such a loop must advance the reader.
        /// </summary>
        bool endTag(XmlReader r, string name)
        {
            return (r.Name == name) && (r.NodeType == XmlNodeType.EndElement);
        }

        /// <summary>
        /// Walks the top-level nodes; a Scene element is parsed through its own subtree reader, and
        /// every other node, such as an XML declaration, is only logged.
        /// </summary>
        void loadXmlScene(XmlReader r)
        {
            while (r.Read())
            {

                if (r.Name == "Scene" && (r.NodeType == XmlNodeType.Element))
                {
                    // load scene
                    loadScene(r.ReadSubtree());

                    // After loadScene closes the subtree reader, the outer reader sits at the end
                    // of the Scene element, and Skip moves it to the next top-level node.
                    r.Skip();
                }
                else
                {
                    Console.Write("Not Handling Root Node: ");
                    info(r);
                }
            }
        }

        /// <summary>
        /// Checks the format version, then handles the child sections in document order. Faces
        /// resolve materials by name and targets resolve cameras, so Materials must come before
        /// Geometry and Cameras before Targets.
        /// </summary>
        void loadScene(XmlReader r)
        {
            r.MoveToContent();
            Debug.Assert(r.Name == "Scene");
            // The reader stays on the attribute, and the Read below moves it to the first child
            // element.
            r.MoveToAttribute("version");
            version = int.Parse(r.Value);

            int expectedVersion = 12;

            if (version != expectedVersion)
                Console.WriteLine("WARNING: version({0}) different than expected({1}). Loading may fail!", version, expectedVersion);

            Debug.Assert(version == expectedVersion);


            r.Read();
            // load all nodes
            while (!endTag(r, "Scene"))
            {
                switch (r.Name)
                {
                    case "Geometry":
                        loadGeometry(r.ReadSubtree());
                        break;
                    case "Materials":
                        loadMaterials(r.ReadSubtree());
                        break;
                    case "Targets":
                        loadTargets(r.ReadSubtree());
                        break;
                    case "Cameras":
                        loadCameras(r.ReadSubtree());
                        break;
                    default:
                        Console.Write("Skippin scene node: ");
                        info(r);
                        break;

                }
                // Moves past the child just handled, whether or not its loader consumed the
                // subtree.
                r.Skip();
            }
            r.Close();

        }

        /// <summary>
        /// Turns every Object3d child into a mesh; any other child is logged and skipped.
        /// </summary>
        void loadGeometry(XmlReader r)
        {
            r.MoveToContent();
            Debug.Assert(r.Name == "Geometry");
            r.Read();

            while (!endTag(r, "Geometry"))
            {
                switch (r.Name)
                {
                    case "Object3d":
                        loadObject3d(r.ReadSubtree());
                        r.Skip();
                        break;
                    default:
                        Console.Write("Skippin Geometry node: ");
                        info(r);
                        r.Skip();
                        break;
                }
            }
            r.Close();
        }

        /// <summary>
        /// Builds one mesh from its transform, animation channels, vertices, texture coordinates
        /// and faces. The mesh gets the scene's material table when it is constructed.
        /// </summary>
        void loadObject3d(XmlReader r)
        {
            Talnetec.Glue.Mesh.Mesh mesh = new Talnetec.Glue.Mesh.Mesh(scene.Materials);

            r.MoveToContent();
            Debug.Assert(r.Name == "Object3d");
            r.Read();
            // gets content of Mesh tag....

            while (!endTag(r, "Object3d"))
            {
                switch (r.Name)
                {
                    case "Matrix":
                        // The exported matrix is right-multiplied by the axis conversion before it
                        // becomes the mesh's local axis.
                        mesh.LocalAxis = loadMatrix(r.ReadSubtree()) * AxisConvertMatrix;
                        r.Skip();
                        break;
                    case "Position":
                        loadPosition(r.ReadSubtree(), mesh);
                        r.Skip();
                        break;
                    case "Scale":
                        loadScale(r.ReadSubtree(), mesh);
                        r.Skip();
                        break;
                    case "Rotation":
                        loadRotation(r.ReadSubtree(), mesh);
                        r.Skip();
                        break;
                    case "Vertices":
                        loadVertices(r.ReadSubtree(), mesh);
                        r.Skip();
                        break;
                    case "TexVertices":
                        loadTexVertices(r.ReadSubtree(), mesh);
                        r.Skip();
                        break;
                    case "Faces":
                        loadFaces(r.ReadSubtree(), mesh);
                        r.Skip();
                        break;
                    default:
                        Console.Write("Skippin object3d node: ");
                        info(r);
                        r.Skip();
                        break;
                }

            }

            r.Close();

            // The display list is built only after all children are read, because it needs the
            // complete vertex, texture and face data.
            mesh.MakeDisplayList();

            scene.Meshes.Add(mesh);

        }

        /// <summary>
        /// Reads Row elements: the 1-based row attribute selects the row, and x, y and z fill
        /// columns 0 to 2. The result is transposed before it is returned.
        /// </summary>
        Matrix loadMatrix(XmlReader r)
        {
            Matrix matrix = new Matrix();
            r.MoveToContent();
            Debug.Assert(r.Name == "Matrix");
            r.Read();
            // row has to be set by the row attribute before x, y or z is read, because attributes
            // are applied in the order they appear on the element.
            int row = -1;
            while (!endTag(r, "Matrix"))
            {
                switch (r.Name)
                {
                    case "Row":
                        while (r.MoveToNextAttribute())
                        {
                            switch (r.Name)
                            {
                                case "row":
                                    row = int.Parse(r.Value) - 1;
                                    break;
                                case "x":
                                    matrix[row, 0] = float.Parse(r.Value);
                                    break;
                                case "y":
                                    matrix[row, 1] = float.Parse(r.Value);
                                    break;
                                case "z":
                                    matrix[row, 2] = float.Parse(r.Value);
                                    break;
                                default:
                                    Console.Write("Ignoring Matrix Junk: ");
                                    info(r);
                                    break;
                            }
                        }
                        r.Skip();
                        break;
                    default:
                        Console.Write("Skippin matrix node: ");
                        info(r);
                        r.Skip();
                        break;
                }
            }
            r.Close();
            // Transposing turns each file row into a column: the x of row 2 is written to [1,0]
            // and ends at [0,1].
            matrix.Transpose();
            return matrix;
        }

        /// <summary>
        /// Reads only the x, y and z attributes; normals, id and anim are ignored, and missing
        /// coordinates keep their Vertex defaults. The reader is left on an attribute, so callers
        /// can still query attributes or Read to the first child.
        /// </summary>
        public Vertex LoadVertex(XmlReader r)
        {
            Vertex v = new Vertex();
            while (r.MoveToNextAttribute())
            {
                switch (r.Name)
                {
                    case "x":
                        v.X = float.Parse(r.Value);
                        break;
                    case "y":
                        v.Y = float.Parse(r.Value);
                        break;
                    case "z":
                        v.Z = float.Parse(r.Value);
                        break;
                    case "nx":
                        break;
                    case "ny":
                        break;
                    case "nz":
                        break;
                    case "id":
                        break;
                    case "anim":
                        break;
                    default:
                        Console.Write("Skippin Vertex Attribute: ");
                        info(r);
                        break;
                }
            }
            return v;
        }

        /// <summary>
        /// w is negated. Because q and -q describe the same rotation, (-w, x, y, z) gives the
        /// inverse of the rotation stored in the file.
        /// </summary>
        public Quaternion LoadQuaternion(XmlReader r)
        {
            Quaternion q = new Quaternion();
            while (r.MoveToNextAttribute())
            {
                switch (r.Name)
                {
                    case "anim":
                        break;
                    case "w":
                        q.W = -float.Parse(r.Value);
                        break;
                    case "x":
                        q.X = float.Parse(r.Value);
                        break;
                    case "y":
                        q.Y = float.Parse(r.Value);
                        break;
                    case "z":
                        q.Z = float.Parse(r.Value);
                        break;
                    default:
                        Console.Write("Skippin Quat Attribute: ");
                        info(r);
                        break;
                }
            }

            return q;
        }

        /// <summary>
        /// Adds position keys to the mesh's keyframer: from the Anim child when the element has an
        /// anim attribute, otherwise a single zero position at time 0. The static coordinates are
        /// read but not stored.
        /// </summary>
        void loadPosition(XmlReader r, Talnetec.Glue.Mesh.Mesh mesh)
        {
            r.MoveToContent();
            Debug.Assert(r.Name == "Position");
            LoadVertex(r);
            bool animated = false;
            // Only the presence of an anim attribute matters; its value is never read.
            if (r.MoveToAttribute("anim"))
                animated = true;

            if (animated)
            {
                r.Read();

                while (!endTag(r, "Position"))
                {
                    switch (r.Name)
                    {
                        case "Anim":
                            loadPositionAnim(r.ReadSubtree(), mesh.Animation, Talnetec.Glue.Math3d.Keyframer.ChannelType.POSITION);
                            animated = true;
                            r.Skip();
                            break;
                        default:
                            Console.Write("Skippin Position node: ");
                            info(r);
                            r.Skip();
                            break;
                    }
                }

            }

            // Keeps the mesh's POSITION channel from being empty when the file gives no animation.
            if (!animated)
            {
                mesh.Animation.AddPosition(0, new Vertex());
            }

            r.Close();
        }

        /// <summary>
        /// Adds each named Target's position to the paths of the cameras that reference it, as
        /// look-at keys, using the names stored in cameraTargetsLook.
        /// </summary>
        Dictionary<string, List<Vertex>> loadTargets(XmlReader r)
        {
            Dictionary<string, List<Vertex>> targets = new Dictionary<string, List<Vertex>>();
            r.MoveToContent();
            Debug.Assert(r.Name == "Targets");
            r.Read();

            while (!endTag(r, "Targets"))
            {
                switch (r.Name)
                {
                    case "Target":
                        string name = "";
                        while (r.MoveToNextAttribute())
                        {
                            switch (r.Name)
                            {
                                case "name":
                                    name = r.Value;
                                    break;
                                default:
                                    Console.Write("Skippin Target attribute: ");
                                    info(r);
                                    break;
                            }
                        }


                        // A Target must be named, because the name is its only link to the
                        // cameras.
                        Debug.Assert(name != "", "geen lege target naam vuile turk!!!one1cos(0)");

                        // target->camera hack :P
                        r.Read();

                        // Loading Targets attributes (Positions and Rotations)
                        while (!endTag(r, "Target"))
                        {
                            switch (r.Name)
                            {
                                case "Matrix":
                                    Matrix transform = loadMatrix(r.ReadSubtree()) * AxisConvertMatrix;
                                    r.Skip();
                                    break;
                                case "Position":
                                    // LoadVertex leaves the reader on an attribute; the whole
                                    // Position is then read into a node, which leaves the reader
                                    // on the node after it.
                                    Vertex position = this.LoadVertex(r);
                                    bool animated = false;
                                    r.MoveToElement();
                                    XmlNode positionNode = new XmlDocument().ReadNode(r);
                                    // A target shared by several cameras puts the same look-at
                                    // data into the path of each one.
                                    foreach (Camera camera in this.cameraTargetsLook.Keys)
                                    {
                                        if (this.cameraTargetsLook[camera] == name)
                                        {
                                            // Each camera reads the Position with a reader of its own.
                                            XmlReader p = new XmlNodeReader(positionNode);
                                            p.Read();
                                            p.Read(); // -> position child
                                            switch (p.Name)
                                            {
                                                case "Anim":
                                                    // Animated look-at keys are multiplied by the axis
                                                    // conversion matrix before they are stored.
                                                    this.loadPositionAnim(p.ReadSubtree(), camera.Path, Glue.Math3d.Keyframer.ChannelType.LOOKAT, AxisConvertMatrix);
                                                    animated = true;
                                                    break;
                                                default:
                                                    Console.Write("Skippin target position node: ");
                                                    info(p);
                                                    break;
                                            }
                                            // Without an Anim child, the camera gets one fixed
                                            // look-at key at time 0 from the static position,
                                            // converted as the animated keys are.
                                            if (!animated)
                                                camera.Path.AddLookat(0, AxisConvertMatrix * position);
                                        }
                                    }
                                    break;
                                case "Rotation":
                                    r.Skip();
                                    break;
                                case "Scale":
                                    r.Skip();
                                    break;
                                default:
                                    Console.Write("Skippin Target node: ");
                                    info(r);
                                    r.Skip();
                                    break;
                            }
                        }

                        break;
                    default:
                        Console.Write("Skippin Targets node: ");
                        info(r);
                        break;
                }
                // Moves past the Target or the skipped node, so the loop reaches the next sibling
                // or the Targets end tag.
                r.Skip();
            }
            return targets;

        }

        /// <summary>
        /// Overload for channels without a transform; a newly constructed Matrix is passed on and
        /// multiplies each key.
        /// </summary>
        void loadPositionAnim(XmlReader r, Keyframer k, Keyframer.ChannelType target)
        {
            this.loadPositionAnim(r, k, target, new Matrix());
        }

        /// <summary>
        /// Reads Anim, then Position_XYZ, then its Key elements. Each key time loses its final
        /// character and is divided by fps; x, y and z are multiplied by matrix before going to the
        /// POSITION or LOOKAT channel.
        /// </summary>
        void loadPositionAnim(XmlReader r, Keyframer k, Keyframer.ChannelType target, Matrix matrix)
        {
            r.MoveToContent();
            Debug.Assert(r.Name == "Anim", "wel anim voor position doen tering hoer! " + r.Name);
            r.Read();
            Debug.Assert(r.Name == "Position_XYZ", "wel position doen tering hoer! " + r.Name);

            r.Read();
            while (!endTag(r, "Position_XYZ"))
            {
                switch (r.Name)
                {
                    case "Key":
                        float time = 0;
                        Vertex v = new Vertex();
                        while (r.MoveToNextAttribute())
                        {
                            switch (r.Name)
                            {
                                case "time":
                                    string val = r.Value;
                                    // The last character of the time value is dropped before
                                    // parsing, so 75 followed by a one-character suffix becomes
                                    // 75, which is 75 / 25 = 3 seconds.
                                    time = float.Parse(val.Substring(0, val.Length - 1));
                                    break;
                                case "x":
                                    v.X = float.Parse(r.Value);
                                    break;
                                case "y":
                                    v.Y = float.Parse(r.Value);
                                    break;
                                case "z":
                                    v.Z = float.Parse(r.Value);
                                    break;
                                default:
                                    Console.Write("Skippin pos key Attribute: ");
                                    info(r);
                                    break;
                            }
                        }


                        // One key is added for each Key element, after all of its attributes are
                        // read. Only POSITION and LOOKAT are accepted; any other channel type
                        // throws.
                        switch (target)
                        {
                            case Keyframer.ChannelType.POSITION:
                                k.AddPosition(time / fps, matrix * v);
                                break;
                            case Keyframer.ChannelType.LOOKAT:
                                k.AddLookat(time / fps, matrix * v);
                                break;
                            default:
                                throw new Exception("godverdomme! hoe durf je " + target + " op te geven als target!!!one!!");
                        }
                        r.Skip();
                        break;
                    default:
                        Console.Write("Skippin Positionxyz node: ");
                        info(r);
                        r.Skip();
                        break;
                }
            }
            r.Close();
        }

        /// <summary>
        /// Works like loadPosition: the static scale is ignored, and a mesh without an anim
        /// attribute gets a unit scale key (1, 1, 1) at time 0.
        /// </summary>
        void loadScale(XmlReader r, Talnetec.Glue.Mesh.Mesh m)
        {
            r.MoveToContent();
            Debug.Assert(r.Name == "Scale");
            this.LoadVertex(r);
            bool animated = false;
            if (r.MoveToAttribute("anim"))
                animated = true;

            // The Read runs before the branch, so the animated loop starts on the first child
            // element.
            r.Read();
            if (!animated)
            {
                m.Animation.AddScale(0, new Vertex(1, 1, 1));
            }
            else
            {
                while (!endTag(r, "Scale"))
                {
                    switch (r.Name)
                    {
                        case "Anim":
                            loadScaleAnim(r.ReadSubtree(), m.Animation);
                            animated = true;
                            r.Skip();
                            break;
                        default:
                            Console.Write("Skippin scale node: ");
                            info(r);
                            r.Skip();
                            break;
                    }
                }

            }

            r.Close();
        }

        /// <summary>
        /// Reads Anim, then Bezier_Scale, then its Key elements; scale keys are stored without any
        /// matrix, with times converted from frames through fps.
        /// </summary>
        void loadScaleAnim(XmlReader r, Keyframer k)
        {
            r.MoveToContent();
            Debug.Assert(r.Name == "Anim");
            r.Read();
            Debug.Assert(r.Name == "Bezier_Scale");

            r.Read();
            while (!endTag(r, "Bezier_Scale"))
            {
                switch (r.Name)
                {
                    case "Key":
                        Vertex v = new Vertex();
                        float time = 0;
                        while (r.MoveToNextAttribute())
                        {
                            switch (r.Name)
                            {
                                case "time":
                                    string val = r.Value;
                                    time = float.Parse(val.Substring(0, val.Length - 1));
                                    break;
                                case "x":
                                    v.X = float.Parse(r.Value);
                                    break;
                                case "y":
                                    v.Y = float.Parse(r.Value);
                                    break;
                                case "z":
                                    v.Z = float.Parse(r.Value);
                                    break;
                                default:
                                    Console.Write("Skippin scale key Attribute: ");
                                    info(r);
                                    break;
                            }
                        }
                        // One scale key is added for each Key element, after all of its attributes
                        // are read; missing components keep the Vertex defaults.
                        k.AddScale(time / fps, v);

                        r.Skip();
                        break;
                    default:
                        Console.Write("Skippin bezierscale node: ");
                        info(r);
                        r.Skip();
                        break;
                }
            }
            r.Close();
        }

        /// <summary>
        /// Same pattern as loadScale: a default Quaternion key at time 0 when not animated,
        /// otherwise the Quats keys from the Anim child.
        /// </summary>
        void loadRotation(XmlReader r, Talnetec.Glue.Mesh.Mesh mesh)
        {
            r.MoveToContent();
            Debug.Assert(r.Name == "Rotation");
            this.LoadQuaternion(r);
            bool animated = false;
            if (r.MoveToAttribute("anim"))
                animated = true;

            r.Read();
            if (!animated)
            {
                mesh.Animation.AddRotation(0, new Quaternion());
            }
            else
            {
                while (!endTag(r, "Rotation"))
                {
                    switch (r.Name)
                    {
                        case "Anim":
                            loadRotationAnim(r.ReadSubtree(), mesh.Animation);
                            animated = true;
                            r.Skip();
                            break;
                        default:
                            Console.Write("Skippin rotation node: ");
                            info(r);
                            r.Skip();
                            break;
                    }
                }

            }


            r.Close();

        }

        /// <summary>
        /// Reads Anim, then Quats, then its Key elements; w is negated exactly as in
        /// LoadQuaternion, so animated and static rotations follow the same convention.
        /// </summary>
        void loadRotationAnim(XmlReader r, Keyframer k)
        {
            r.MoveToContent();
            Debug.Assert(r.Name == "Anim");
            r.Read();
            Debug.Assert(r.Name == "Quats");

            r.Read();
            while (!endTag(r, "Quats"))
            {
                switch (r.Name)
                {
                    case "Key":
                        float time = 0;
                        Quaternion q = new Quaternion();
                        while (r.MoveToNextAttribute())
                        {
                            switch (r.Name)
                            {
                                case "time":
                                    string val = r.Value;
                                    time = float.Parse(val.Substring(0, val.Length - 1));
                                    break;
                                case "w":
                                    q.W = -float.Parse(r.Value);
                                    break;
                                case "x":
                                    q.X = float.Parse(r.Value);
                                    break;
                                case "y":
                                    q.Y = float.Parse(r.Value);
                                    break;
                                case "z":
                                    q.Z = float.Parse(r.Value);
                                    break;
                                default:
                                    Console.Write("Skippin rot key Attribute: ");
                                    info(r);
                                    break;
                            }
                        }
                        k.AddRotation(time / fps, q);
                        r.Skip();
                        break;
                    default:
                        Console.Write("Skippin quat node: ");
                        info(r);
                        r.Skip();
                        break;
                }
            }
            r.Close();
        }

        /// <summary>
        /// Vertices are appended in file order, so a vertex's list index is the 0-based form of the
        /// 1-based id that faces use to refer to it.
        /// </summary>
        void loadVertices(XmlReader r, Talnetec.Glue.Mesh.Mesh mesh)
        {
            r.MoveToContent();
            Debug.Assert(r.Name == "Vertices");
            r.Read();
            while (!endTag(r, "Vertices"))
            {
                switch (r.Name)
                {
                    case "Vertex":
                        Vertex v = this.LoadVertex(r);
                        mesh.Vertices.Add(v);
                        r.Skip();
                        break;
                    default:
                        Console.Write("Skippin vertices node: ");
                        info(r);
                        r.Skip();
                        break;
                }
            }
            r.Close();
        }

        /// <summary>
        /// Creates the texture-coordinate list for the channel given by the channel attribute and
        /// fills it from the TexVertex elements.
        /// </summary>
        void loadTexVertices(XmlReader r, Talnetec.Glue.Mesh.Mesh mesh)
        {
            r.MoveToContent();
            Debug.Assert(r.Name == "TexVertices");
            int channel;
            if (r.MoveToAttribute("channel"))
                channel = int.Parse(r.Value);
            else
                throw new Exception("Error in Sax loader: TexVertices tag missing a channel attrib.");
            // List.Insert throws when channel is greater than the current count, so channels must
            // appear in order from 0; putting channel 1 first on an empty list fails.
            mesh.Textures.Insert(channel, new List<TextureCoordinate>());

            r.Read();
            while (!endTag(r, "TexVertices"))
            {
                switch (r.Name)
                {
                    case "TexVertex":
                        TextureCoordinate tc = new TextureCoordinate();
                        while (r.MoveToNextAttribute())
                        {
                            switch (r.Name)
                            {
                                case "id":
                                    break;
                                case "w":
                                    break;
                                case "u":
                                    tc.U = float.Parse(r.Value);
                                    break;
                                case "v":
                                    // V is flipped and w is dropped, so a v of 0.25 in the file is
                                    // stored as 0.75.
                                    tc.V = 1f - float.Parse(r.Value);
                                    break;
                                default:
                                    Console.Write("Skippin texvertex Attribute: ");
                                    info(r);
                                    break;
                            }
                        }
                        mesh.Textures[channel].Add(tc);
                        r.Skip();
                        break;
                    default:
                        Console.Write("Skippin texvertex node: ");
                        info(r);
                        r.Skip();
                        break;
                }
            }
            r.Close();
        }

        /// <summary>
        /// Loads each Face through its own subtree reader and appends it to the mesh.
        /// </summary>
        void loadFaces(XmlReader r, Talnetec.Glue.Mesh.Mesh mesh)
        {
            r.MoveToContent();
            Debug.Assert(r.Name == "Faces");
            r.Read();
            while (!endTag(r, "Faces"))
            {
                switch (r.Name)
                {
                    case "Face":
                        loadFace(r.ReadSubtree(), mesh);
                        r.Skip();
                        break;
                    default:
                        Console.Write("Skippin faces node: ");
                        info(r);
                        r.Skip();
                        break;
                }
            }
            r.Close();
        }

        /// <summary>
        /// Builds one face: the material from its attribute, then one vertex index per corner, then
        /// texture indices per channel; normals are skipped.
        /// </summary>
        void loadFace(XmlReader r, Talnetec.Glue.Mesh.Mesh mesh)
        {
            r.MoveToContent();
            Debug.Assert(r.Name == "Face");
            Face f = new Face();
            while (r.MoveToNextAttribute())
            {
                switch (r.Name)
                {
                    case "SmoothGroup":
                        break;
                    case "material":
                        // Looked up by name in scene.Materials, so the Materials section must be
                        // loaded before Geometry.
                        f.Material = scene.Materials[r.Value];
                        break;
                    default:
                        Console.Write("Skippin face attribute: ");
                        info(r);
                        break;
                }
            }
            r.Read();
            while (!endTag(r, "Face"))
            {
                int count;
                int texturechannel;
                switch (r.Name)
                {
                    case "VertIndices":
                        count = 0;
                        // Starts on the VertIndices element and reads forward to its end tag; each
                        // v element fills the next corner slot.
                        while (!endTag(r, "VertIndices"))
                        {
                            r.Read();

                            if (r.Name == "v")
                            {
                                while (r.MoveToNextAttribute())
                                {
                                    if (r.Name == "id")
                                    {
                                        VertexIndex index = new VertexIndex();
                                        // File ids are 1-based: id 1 refers to mesh.Vertices[0].
                                        index.Vertex = int.Parse(r.Value) - 1;
                                        f[count] = index;
                                    }
                                }

                                ++count;
                            }
                        }
                        r.Skip();
                        break;
                    case "TexVertIndices":
                        texturechannel = -1;
                        // channel is the only accepted attribute; any other attribute throws, and
                        // so does a missing one.
                        while (r.MoveToNextAttribute())
                        {
                            if (r.Name == "channel")
                                texturechannel = int.Parse(r.Value);
                            else
                                throw new Exception("Error loading texcoord channel");
                        }
                        if (texturechannel == -1)
                            throw new Exception("Error loading texcoord channel.");

                        count = 0;
                        while (!endTag(r, "TexVertIndices"))
                        {
                            r.Read();

                            if (r.Name == "v")
                            {
                                while (r.MoveToNextAttribute())
                                {
                                    if (r.Name == "id")
                                    {
                                        // Corners are counted in the same order as VertIndices,
                                        // which must come first so that f[count] exists. The index
                                        // is inserted at the channel position of that corner's UV
                                        // list, and id 3 becomes 2.
                                        f[count].UV.Insert(texturechannel, int.Parse(r.Value) - 1);
                                    }
                                }

                                ++count;
                            }
                        }
                        r.Skip();
                        break;
                    case "Normal":
                        r.Skip();
                        break;
                    default:
                        Console.Write("Skippin face node: ");
                        info(r);
                        r.Skip();
                        break;

                }
            }
            r.Close();

            mesh.Faces.Add(f);

        }

        /// <summary>
        /// Builds a Camera from each TargetCamera: clip planes and field of view from the
        /// attributes, position keys from the Position animation, and the target name stored for
        /// loadTargets.
        /// </summary>
        void loadCameras(XmlReader r)
        {
            r.MoveToContent();
            Debug.Assert(r.Name == "Cameras");
            r.Read();
            while (!endTag(r, "Cameras"))
            {
                switch (r.Name)
                {
                    case "TargetCamera":
                        Camera camera = new Camera();
                        while (r.MoveToNextAttribute())
                        {
                            switch (r.Name)
                            {
                                case "name":
                                    camera.Name = r.Value;
                                    break;
                                case "nearClip":
                                    camera.ClipNear = float.Parse(r.Value);
                                    break;
                                case "farClip":
                                    camera.ClipFar = float.Parse(r.Value);
                                    break;
                                case "fov":
                                    camera.Fov = float.Parse(r.Value);
                                    break;
                                default:
                                    Console.Write("Skippin camera attribute: ");
                                    info(r);
                                    break;
                            }
                        }

                        // Stays null until a Matrix child is read, and the position keys are
                        // multiplied by it, so Matrix must come before Position.
                        Matrix cameraMatrix = null;

                        // Moves from the last attribute to the camera's first child element.
                        r.Read();
                        while (!endTag(r, "TargetCamera"))
                        {
                            switch (r.Name)
                            {
                                case "Matrix":
                                    cameraMatrix = loadMatrix(r.ReadSubtree()) * AxisConvertMatrix;
                                    r.Skip();
                                    break;
                                case "Position":
                                    Vertex position = this.LoadVertex(r);
                                    // The static position is transformed with AxisConvertMatrix,
                                    // while its animation keys use the camera's own matrix.
                                    camera.Position = AxisConvertMatrix * position;
                                    r.Read(); // anim tag
                                    // A camera Position must contain an Anim child, and the reader
                                    // is expected to be on it right after the Read.
                                    Debug.Assert(r.Name == "Anim", "GODVERDOMME! " + r);
                                    this.loadPositionAnim(r.ReadSubtree(), camera.Path, Talnetec.Glue.Math3d.Keyframer.ChannelType.POSITION, cameraMatrix);
                                    r.Skip(); // anim node
                                    r.Skip(); // position node
                                    break;
                                case "Roll":
                                    // The contents of Roll are never read; every camera with a
                                    // Roll element gets a single zero roll key at time 0.
                                    camera.Path.AddRoll(0, 0);
                                    r.Skip();
                                    break;
                                case "Scale":
                                    r.Skip();
                                    break;
                                // target accounted for in targets section
                                case "Target":
                                    while (r.MoveToNextAttribute())
                                    {
                                        switch (r.Name)
                                        {
                                            case "name":
                                                // Stored here and used by loadTargets, which can
                                                // only find cameras that were parsed earlier.
                                                this.cameraTargetsLook[camera] = r.Value;
                                                break;
                                            default:
                                                Console.Write("Skippin taget attribute: ");
                                                info(r);
                                                break;
                                        }
                                    }
                                    r.Skip();
                                    break;
                                default:
                                    Console.Write("Skippin target camera node: ");
                                    info(r);
                                    r.Skip();
                                    break;
                            }
                        }
                        // Moves past the TargetCamera end tag before the camera is stored under
                        // its name.
                        r.Skip();
                        scene.Cameras[camera.Name] = camera;
                        break;
                    default:
                        Console.Write("Skippin cameras node: ");
                        info(r);
                        r.Skip();
                        break;
                }

            }
        }

        /// <summary>
        /// Loads each Shader child as a material.
        /// </summary>
        void loadMaterials(XmlReader r)
        {
            r.MoveToContent();
            Debug.Assert(r.Name == "Materials");
            r.Read();
            while (!endTag(r, "Materials"))
            {
                switch (r.Name)
                {
                    case "Shader":
                        loadShader(r.ReadSubtree());
                        r.Skip();
                        break;
                    default:
                        Console.Write("Skippin mat node: ");
                        info(r);
                        r.Skip();
                        break;
                }
            }
        }

        /// <summary>
        /// Creates a material from the name and type attributes and its texturemap children, then
        /// registers it by name.
        /// </summary>
        void loadShader(XmlReader r)
        {
            r.MoveToContent();
            Material m = new Material();
            int type = -1;
            while (r.MoveToNextAttribute())
            {
                if (r.Name == "name")
                {
                    m.Name = r.Value;
                }
                else if (r.Name == "type")
                {
                    type = int.Parse(r.Value);
                }
            }

            // A shader without a type attribute trips this assertion.
            Debug.Assert(type != -1, "Shader type = " + type);

            r.Read();
            while (!endTag(r, "Shader"))
            {
                switch (r.Name)
                {
                    case "texturemap":
                        string slot = "";
                        string file = "";
                        while (r.MoveToNextAttribute())
                        {
                            if (r.Name == "slot")
                            {
                                slot = r.Value;
                            }
                            else if (r.Name == "file")
                            {
                                file = r.Value;
                            }
                        }

                        Debug.Assert(file != "", "vuile homo! file = " + file);
                        Debug.Assert(slot != "", "vuile homo! slut = " + slot);

                        // Texture paths are relative to DataDir, the same prefix the scene file
                        // uses.
                        Texture t = TextureManager.LoadTexture(DataDir + file, DataDir + file);

                        // Only the diffuse and lightmap slots are supported; any other slot
                        // throws.
                        switch (slot)
                        {
                            case "diffuse":
                                m.Diffuse = t;
                                break;
                            case "lightmap":
                                m.Lightmap = t;
                                break;
                            default:
                                throw new Exception("matering suxors : " + slot);
                        }

                        r.Skip();
                        break;
                    default:
                        Console.Write("Skippin Shader node: ");
                        r.Skip();
                        info(r);
                        break;
                }
            }
            // Registered under its name, which is what the material attribute of a Face refers to.
            scene.Materials.Add(m.Name, m);
        }
    }
}
