/*
 * Renders a pool of textured quad particles through a shader. They spawn at a point given by three
 * expression parsers evaluated at timer, fly off in random directions, and respawn when their time
 * to live runs out. Each Draw call resizes the pool to Number, picks the blend function from Mode,
 * binds the shader with the texture and gradient, and draws every particle, resetting dead ones
 * through setParticle. partlist and lastAmount are kept at the same count.
 */
using System;
using System.Collections.Generic;
using Tao.OpenGl;

using Talnetec.Glue;
using Talnetec.Glue.Math3d;
namespace Talnetec.Effects {
  public class Particle : Effect {
    public Particle () {
      Console.WriteLine ("Particle constructor called");
      shader = new Shader ();
      shader.SetVertex("data/parti.vert");
      shader.SetFragment("data/parti.frag");
      shader.Build();
      
    }
    ~Particle () {
      Console.WriteLine ("Particle deinit called");
    }
    /// <summary>
    /// Count of particles currently in partlist, compared with Number each frame to grow or trim
    /// the list.
    /// </summary>
    int lastAmount = 0;
    Shader shader;
    [Parameter (Min=0, Max=100)]
    public float
      Life = 10,
      LifeVar = 0;
    
    [Parameter (Min=0, Max=100)]
    public float
      Number = 87;
    
    [Parameter (Min=0, Max=100)]
    public float
      MotionRandomness = 60,
      MotionRandomnessVar = 12;
    
    [Parameter (Min=0, Max=100)]
    public float
      Size = 20,
      SizeVar = 15;
    
    [Parameter (Min=-300, Max=300)]
    public float
      Spin = -300;
    [Parameter (Min=0, Max=600)]
    public float
      SpinVar = 600;
    
    [Parameter (Min=0, Max=1)]
    public float
      Velocity = 1,
      VelocityVar = 0.1f;
    
    
    [Parameter (Min=0, Max=100)]
    public float
      Visibility = 100;
    
    [Parameter (Min=-100, Max=100)]
    public float
      Weight = -30;
    
    [Parameter (Min=0, Max=100)]
    public float
      WeightVar = 15;
    
    [Parameter (Min=0, Max=100)]
    public float Bounce = 0, BounceVar = 0;
    [Parameter]
    public string Mode = "add";
    
    /// <summary>
    /// see image-file for visualisation of concept (hint: #ffffff != #000000)
    /// </summary>
    [Parameter]
    public Texture gradient, texture;
    
    static Parser defaultZ = new Parser ("1");
    
    /// <summary>
    /// position
    /// </summary>
    [Parameter]
    public Parser x = new Parser ("s(t*0.1)");
    /// <summary>
    /// position
    /// </summary>
    [Parameter]
    public Parser y= new Parser ("c(t*0.1)");
    /// <summary>
    /// position
    /// </summary>
    [Parameter]
    public Parser z = defaultZ; 
    
    /// <summary>
    /// timer
    /// </summary>
    [Parameter]
    public float timer;
    
    
    
    
    /// <summary>
    /// Spawn position, read from the parsers once per Draw and used by every setParticle call in
    /// that frame.
    /// </summary>
    float xP, yP, zP, lifeP;
    List<Part> partlist = new List<Part> ();
    
    private class Part {
      public Vertex Position, Direction;
      public TimeSpan Ttl;
      public float Spin, Size;
      /// <summary>
      /// Fraction of lifetime elapsed, 0 at spawn and 1 at Death. With a 10 ms Ttl and 4 ms left it
      /// gives 1 - 4/10 = 0.6, and it passes 1 once Death is behind.
      /// </summary>
      public float Age {
        get {
          return 1 - (float)(Death - DateTime.Now).Ticks/Ttl.Ticks;
          
        }
      }
      public void Draw () {
        // A zero Ttl would make Age divide by zero, so such a particle is not drawn.
        if (Ttl.Ticks == 0) return;
        (Position + Direction * Age).glTranslate ();
        Gl.glColor4d (1, 1, 1, Age);
        // The angle grows from 0 to Spin degrees over the lifetime.
        Gl.glRotated (Age*Spin, 0, 0, 1);
        // Size is a percentage of the unit quad, so Size 20 scales it to 0.2.
        Gl.glScaled (Size/100, Size/100, Size/100);
        Gl.glBegin (Gl.GL_QUADS);
        Gl.glTexCoord2d (0, 1);
        Gl.glVertex2d (-1, 1);
        Gl.glTexCoord2d (1, 1);
        Gl.glVertex2d (1, 1);
        Gl.glTexCoord2d (1, 0);
        Gl.glVertex2d (1, -1);
        Gl.glTexCoord2d (0, 0);
        Gl.glVertex2d (-1, -1);
        Gl.glEnd();
    }
      public DateTime Death = DateTime.Now;
    }
    /// <summary>
    /// Reuses pp in place. Speed is Velocity plus or minus half of VelocityVar, so 1 and 0.1 give
    /// 0.95 to 1.05. Ttl is Life milliseconds plus or minus half of LifeVar.
    /// </summary>
    private Particle.Part setParticle (Particle.Part pp) {
      pp.Position = new Vertex (xP, yP, zP);
      var h = ((float)rnd.NextDouble()-0.5f);
      var i = ((float)rnd.NextDouble()-0.5f);
      var j = ((float)rnd.NextDouble()-0.5f);
      pp.Direction = (new Vertex (h,i,j).Normalize())
        * ( (-0.5 + rnd.NextDouble()) * VelocityVar + Velocity);
      pp.Ttl = TimeSpan.FromMilliseconds (Life + LifeVar * (-0.5 + rnd.NextDouble()));
      // Keeps Age from dividing by zero when the random lifetime rounds to nothing.
      if (pp.Ttl.Ticks == 0) pp.Ttl = TimeSpan.FromMilliseconds (1);
      pp.Death = DateTime.Now + pp.Ttl;
      // With Spin -300 and SpinVar 600, each particle gets between -600 and 0 degrees.
      pp.Spin = (float) (Spin + (-0.5 + rnd.NextDouble()) * SpinVar);
      pp.Size = (float) (Size+ (-0.5 + rnd.NextDouble()) * SizeVar);
      return pp;
      
    }
    Random rnd = new Random();
    
    public override object Draw () {
      x.SetVar (0, timer);
      y.SetVar (0, timer);
      z.SetVar (0, timer);
      Gl.glPushMatrix ();  
      Gl.glLoadIdentity();
      Gl.glEnable (Gl.GL_BLEND);
      Gl.glClearColor (0.3f,0,0,0);
      // Any Mode other than add, mul or blend throws.
      switch (Mode) {
        case "add":
          Gl.glBlendFunc (Gl.GL_SRC_ALPHA, Gl.GL_ONE);
          break;
        
        case "mul":
          Gl.glBlendFunc (Gl.GL_ZERO, Gl.GL_SRC_COLOR);
          break;
        
        case "blend":
          Gl.glBlendFunc (Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
          break;
        
        default:
          throw new Exception ("onbekende modus: " + Mode);
      }
      // Maps Visibility from the 0 to 100 range to an alpha of 0 to 1.
      float visib = Visibility/100;
      Gl.glColor4d (1, 1, 1, visib);
      xP = x.Calculate ();
      yP = y.Calculate ();
      zP = z.Calculate ();
      lifeP = Life;
      
      // Number is truncated, so 87.9 means 87 particles.
      int amountInt = (int)Number;
      if (lastAmount < amountInt) {
        while (lastAmount < amountInt) {
          var pp = new Particle.Part ();
          setParticle (pp);
          // New particles get a random share of their lifetime, so a freshly grown pool has
          // staggered death times.
          pp.Ttl = TimeSpan.FromTicks ((long)(pp.Ttl.Ticks * rnd.NextDouble()));
          pp.Death = DateTime.Now + pp.Ttl;
          partlist.Add (pp);
          lastAmount ++;
        }
      } else if (lastAmount > amountInt) {
        // Trimming drops entries from the end of the list.
        partlist.RemoveRange (amountInt, lastAmount - amountInt);
        lastAmount = amountInt;
      }
      shader.Bind();
      texture.Bind(0);
      shader.SetUniform ("tex", 0);
      gradient.Bind (1);
      Gl.glTexParameteri (Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_REPEAT);
      Gl.glTexParameteri (Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_REPEAT);

      shader.SetUniform ("gradient", 1);
      foreach (var pp in partlist) {
        // Passes the remaining life fraction, 1 at spawn and 0 at death. It is set before the
        // death check, so a particle reset here still uses its old age for this frame.
        shader.SetUniform ("time", 1 - pp.Age);
        if (pp.Death < DateTime.Now) {
          setParticle (pp);
        }
        // The push and pop keep each particle's translate, rotate and scale from adding up across
        // the loop.
        Gl.glPushMatrix ();
        pp.Draw ();

        Gl.glPopMatrix ();
      }
      Talnetec.Glue.Shader.UnBind ();
      Gl.glPopMatrix ();
      return 0;
      
    }
    
  }
}
