/*
 * Add and the indexer setter both grow the one shared vertex list, which ToString then walks in
 * order.
 */
using System;
using System.Collections.Generic;
using Talnetec.Glue.Math3d;

namespace Talnetec.Glue.Mesh
{
    [Serializable]
    public class Face
    {
        public List<VertexIndex> data;
        public Material Material;
        public Vertex Normal;
        public Face()
        {
            data = new List<VertexIndex>();
            Material =new Material();
        }
        public VertexIndex this[int x]
        {
            get { return data[x]; }
            // Assigning inserts at x instead of replacing, shifting later vertices up one; x equal
            // to Count appends.
            set { data.Insert(x, value); }
        }
        public void Add(VertexIndex v)
        {
            data.Add(v);
        }
        public override string ToString()
        {
            String s="(";
            foreach (VertexIndex v in data)
            {
                // Vertices are joined with no separator, so an empty face gives "(" followed
                // directly by ", material: ".
                s+=v;
            }
            s+=", material: "+Material+")";
            return s;
        }
    }
}
