/*
 * Evaluates the focal field at a point (r, z) by handing an integrand to an Integrator and
 * integrating over the pupil. The scalar model integrates from 0 to 1. The vectorial model
 * integrates over angle from 0 to Alpha and combines three Bessel-weighted integrals. The nested
 * Cache precomputes layer constants from DiffractionParameters and keeps per-node arrays (phase
 * factors, Bessel values, transmission weights), so repeated calls with the same nodes, z or r
 * reuse them. Changing parameters or theory rebuilds the Cache, and changing an integrator setting
 * clears it. Because Integrator and Cache hold per-call state, parallel grid evaluation gives each
 * row its own clone.
 */
using System;




namespace Zenlelio.Micro.Processing.Numerics
{

 /// <summary>
 /// GetIntensity and GetAmplitude rewrite the integrator's integrand and the cache's arrays on
 /// every call, so concurrent callers each need their own instance, as ArrayWorker gets through
 /// Clone.
 /// </summary>
 public class DiffractionIntegral
 {

  private DiffractionParameters parameters;
  private DiffractionTheory theory;
  /// <summary>
  /// Rebuilt whenever Parameters or Theory changes and cleared whenever an integrator setting
  /// changes.
  /// </summary>
  private Cache cache;
  private Integrator integrator = new Integrator();


  //-----------------------------------------------------------------------------------
  public delegate Number PupilFunction( double radius );


  //-----------------------------------------------------------------------------------
  public DiffractionIntegral()
  {

   cache = new Cache(parameters, theory == DiffractionTheory.Scalar);
  }

  //-----------------------------------------------------------------------------------
  public DiffractionIntegral( DiffractionParameters parameters )
  {
   Parameters = parameters;
  }

  //-----------------------------------------------------------------------------------
  public DiffractionParameters Parameters
  {

   get
   {
    return parameters;
   }
   set
   {
    if( parameters != value )
    {
     parameters = value;
     // A new Cache recomputes every layer constant and Alpha from the new parameters and drops the
     // old node arrays.
     cache = new Cache(parameters, theory == DiffractionTheory.Scalar);
    }
   }
  }

  //-----------------------------------------------------------------------------------
  public DiffractionTheory Theory
  {

   get
   {
    return theory;
   }
   set
   {
    if( theory != value )
    {
     theory = value;
     // Rebuilt rather than cleared because the scalar and vectorial paths store different
     // quantities in shared fields such as j0, xNa2 and prj.
     cache = new Cache(parameters, theory == DiffractionTheory.Scalar);
    }
   }
  }

  //-----------------------------------------------------------------------------------
  public IntegrationRule Rule
  {

   get
   {
    return integrator.Rule;
   }
   set
   {
    if( integrator.Rule != value )
    {
     integrator.Rule = value;
     // The cache reuses node arrays without comparing node values, so any setting that can change
     // the integrator's abscissae must clear it; the other setters below do the same.
     cache.Clear();
    }
   }
  }

  // -----------------------------------------------
  public double AbsoluteError
  {

   get
   {
    return integrator.AbsoluteError;
   }
   set
   {
    if( integrator.AbsoluteError != value )
    {
     integrator.AbsoluteError = value;
     cache.Clear();
    }
   }
  }

  //-----------------------------------------------------------------------------------
  public double RelativeError
  {

   get
   {
    return integrator.RelativeError;
   }
   set
   {
    if( integrator.RelativeError != value )
    {
     integrator.RelativeError = value;
     cache.Clear();
    }
   }
  }

  //-----------------------------------------------------------------------------------
  public int MaxIterations
  {

   get
   {
    return integrator.MaxIterations;
   }
   set
   {
    if( integrator.MaxIterations != value )
    {
     integrator.MaxIterations = value;
     cache.Clear();
    }
   }
  }

  //-----------------------------------------------------------------------------------
  public int MaxPoints
  {

   get
   {
    return integrator.MaxPoints;
   }
   set
   {
    if( integrator.MaxPoints != value )
    {
     integrator.MaxPoints = value;
     cache.Clear();
    }
   }
  }

  //-----------------------------------------------------------------------------------
  public double[][] GetIntensityArray( double[] rCoords, double[] zCoords, bool useThreading )
  {

   // The result is indexed [z][r]: one row per z value, each row holding intensities for all
   // rCoords.
   int len = zCoords.Length;
   double[][] result = new double[len][];
   if( useThreading  )
   {
    // parallel
    Threader threader = new Threader(len, new Threader.Worker(ArrayWorker), rCoords, zCoords, result);
    threader.Run();
   }
   else
   {
    // single thread
    for( int i=0; i<len; i++ )
    {
     result[i] = GetIntensityArray(rCoords, zCoords[i]);
    }
   }
   return result;
  }

  //-----------------------------------------------------------------------------------
  public unsafe double[] GetIntensityArray( double[] rCoords, double z )
  {

   int len = rCoords.Length;
   double[] result = new double[len];
   // Every point in the row shares one z, which lets the cache's z-keyed OPD array be reused
   // across radii.
   fixed( double* ap = rCoords, rp = result )
   {
    for( int i=0; i<len; i++ )
    {
     rp[i] = GetIntensity(ap[i], z);
    }
   }
   return result;
  }
  //-----------------------------------------------------------------------------------
  public double GetIntensity( double r, double z )
  {

   double result = 0;
   // Integrand and IntegrandArray are swapped on the shared integrator before each integration,
   // and r and z reach them through the params list in that order.
   switch( theory )
   {
    case DiffractionTheory.Scalar:
     integrator.Integrand = Debye;
     integrator.IntegrandArray = Debye;
     // The scalar variable runs over 0..1; Debye maps it to the squared pupil coordinate x·NAp².
     result = Number.Norm(integrator.Integrate(0, 1, r, z));
     break;
    case DiffractionTheory.Vectorial:
     // J_0 
     integrator.Integrand = DebyeWolf_0;
     integrator.IntegrandArray = DebyeWolf_0;
     // Vectorial integrals run over the aperture angle from 0 to Alpha.
     Number I_0 = integrator.Integrate(0, cache.Alpha, r, z);
     double n0 = I_0.Norm();
     // J_1 
     integrator.Integrand = DebyeWolf_1;
     integrator.IntegrandArray = DebyeWolf_1;
     Number I_1 = integrator.Integrate(0, cache.Alpha, r, z);
     double n1 = I_1.Norm();
     // J_2 
     integrator.Integrand = DebyeWolf_2;
     integrator.IntegrandArray = DebyeWolf_2;
     double n2 = integrator.Integrate(0, cache.Alpha, r, z).Norm();
     // add all together
     result = n0 + 2 * n1 + n2;

     break;
   }
   return result;
  }

  //-----------------------------------------------------------------------------------
  public Number GetAmplitude( double r, double z, double phi )
  {

   // phi is used only in the vectorial case; the scalar amplitude depends on r and z alone.
   Number result = 0d;
   switch( theory )
   {
    case DiffractionTheory.Scalar:
     integrator.Integrand = Debye;
     integrator.IntegrandArray = Debye;
     result = integrator.Integrate(0, 1, r, z);
     break;
    case DiffractionTheory.Vectorial:
     // J_0 
     integrator.Integrand = DebyeWolf_0;
     integrator.IntegrandArray = DebyeWolf_0;
     Number I_0 = integrator.Integrate(0, cache.Alpha, r, z);
     // J_1 
     integrator.Integrand = DebyeWolf_1;
     integrator.IntegrandArray = DebyeWolf_1;
     Number I_1 = integrator.Integrate(0, cache.Alpha, r, z);
     // J_2 
     integrator.Integrand = DebyeWolf_2;
     integrator.IntegrandArray = DebyeWolf_2;
     Number I_2 = integrator.Integrate(0, cache.Alpha, r, z);
     // add all together
     Number c = new Number(0, -1);
     Number C_00 = c * (I_0 + I_2 * System.Math.Cos(2 * phi));
     Number C_01 = c * (I_2 * System.Math.Sin(2 * phi));
     Number C_02 = -2 * (I_1 * System.Math.Cos(phi));

     result = C_00 + C_01 + C_02;                
     break;
   }
   return result;
  }

  //-----------------------------------------------------------------------------------
  public DiffractionIntegral Clone()
  {
   // The copy gets its own Integrator and Cache but shares the same DiffractionParameters
   // reference; Theory is assigned last, so any cache rebuild it triggers sees the final settings.
   return new DiffractionIntegral()
   {
    Parameters = Parameters,
    AbsoluteError = AbsoluteError,
    RelativeError = RelativeError,
    MaxPoints = MaxPoints,
    MaxIterations = MaxIterations,
    Rule = Rule,
    Theory = Theory
   };
  }
  
  //-----------------------------------------------------------------------------------
  internal bool Matches( DiffractionIntegral other )
  {

   // Compares parameters with == plus the theory and every integrator setting; cached arrays are
   // not part of the comparison.
   return  
    parameters == other.parameters &&
    theory == other.theory &&
    AbsoluteError == other.AbsoluteError &&
    MaxIterations == other.MaxIterations &&
    MaxPoints == other.MaxPoints &&
    RelativeError == other.RelativeError &&
    Rule == other.Rule;
  }






  //-----------------------------------------------------------------------------------
  private void ArrayWorker( int id, params object[] list )
  {

   // The list order mirrors the arguments given to Threader in GetIntensityArray: rCoords,
   // zCoords, result.
   double[] rCoords = (double[])list[0];
   double[] zCoords = (double[])list[1];
   double[][] result = (double[][])list[2];
   // Each row runs on a clone, so no two threads touch one integrator or cache; every row
   // therefore rebuilds its cache arrays from scratch.
   result[id] = Clone().GetIntensityArray(rCoords, zCoords[id]);
  }

  //-----------------------------------------------------------------------------------
  private Number DebyeWolf_0( double x, params object[] list )
  {

   bool usePrj = parameters.UseAplanaticCorrection;
   double r = (double)list[0];
   double z = (double)list[1];
   // Wrapping x in a one-element array makes VectorOPDArgumentCache recompute t0..t2 for just this
   // angle, which Jn(r, double) then reads at index 0.
   Number I1 = cache.OPD(z, cache.VectorOPDArgumentCache(new double[]{x})[0], usePrj);
   // VectorJArgumentCache yields sin x here, so the Bessel argument is r·k·n1·sin x; index 0
   // selects the J0·t0 term.
   double J1 = cache.Jn(r, cache.VectorJArgumentCache(new double[]{x})[0])[0];
   return I1  * J1;
  }

  //-----------------------------------------------------------------------------------
  private Number DebyeWolf_1( double x, params object[] list )
  {

   bool usePrj = parameters.UseAplanaticCorrection;
   double r = (double)list[0];
   double z = (double)list[1];
   Number I1 = cache.OPD(z, cache.VectorOPDArgumentCache(new double[]{x})[0], usePrj);
   // Index 1 selects J1·t1.
   double J1 = cache.Jn(r, cache.VectorJArgumentCache(new double[]{x})[0])[1];
   return I1  * J1;
  }

  //-----------------------------------------------------------------------------------
  private Number DebyeWolf_2( double x, params object[] list )
  {

   bool usePrj = parameters.UseAplanaticCorrection;
   double r = (double)list[0];
   double z = (double)list[1];
   Number I1 = cache.OPD(z, cache.VectorOPDArgumentCache(new double[]{x})[0], usePrj);
   // Index 2 selects J2·t2.
   double J1 = cache.Jn(r, cache.VectorJArgumentCache(new double[]{x})[0])[2];
   return I1  * J1;
  }

  //-----------------------------------------------------------------------------------
  private unsafe Number[] DebyeWolf_0( double[] x, params object[] list )
  {

   bool usePrj = parameters.UseAplanaticCorrection;
   double r = (double)list[0];
   double z = (double)list[1];
   // C# evaluates the argument-cache call before entering OPD. That call fills prj, which the OPD
   // array path reads, and t0..t2, which Jn pins and multiplies.
   Number[] I = cache.OPD(z, cache.VectorOPDArgumentCache(x), usePrj);
   // Jn returns all three weighted Bessel rows; this overload keeps row 0.
   double[] J = cache.Jn(r, cache.VectorJArgumentCache(x))[0];
   int len = x.Length;
   Number[] result = new Number[len];
   fixed( double* jp = J )
   {
    fixed( Number* ip = I )
    {
     for( int i=0; i<len; i++ )
     {
      result[i] = ip[i] * jp[i];
     }
    }
   }
   return result;
  }

  //-----------------------------------------------------------------------------------
  private unsafe Number[] DebyeWolf_1( double[] x, params object[] list )
  {

   bool usePrj = parameters.UseAplanaticCorrection;
   double r = (double)list[0];
   double z = (double)list[1];
   Number[] I = cache.OPD(z, cache.VectorOPDArgumentCache(x), usePrj);
   // Row 1: J1 weighted by t1.
   double[] J = cache.Jn(r, cache.VectorJArgumentCache(x))[1];
   int len = x.Length;
   Number[] result = new Number[len];
   fixed( double* jp = J )
   {
    fixed( Number* ip = I )
    {
     for( int i=0; i<len; i++ )
     {
      result[i] = ip[i] * jp[i];
     }
    }
   }
   return result;
  }

  //-----------------------------------------------------------------------------------
  private unsafe Number[] DebyeWolf_2( double[] x, params object[] list )
  {

   bool usePrj = parameters.UseAplanaticCorrection;
   double r = (double)list[0];
   double z = (double)list[1];
   Number[] I = cache.OPD(z, cache.VectorOPDArgumentCache(x), usePrj);
   // Row 2: J2 weighted by t2.
   double[] J = cache.Jn(r, cache.VectorJArgumentCache(x))[2];
   int len = x.Length;
   Number[] result = new Number[len];
   fixed( double* jp = J )
   {
    fixed( Number* ip = I )
    {
     for( int i=0; i<len; i++ )
     {
      result[i] = ip[i] * jp[i];
     }
    }
   }
   return result;
  }

  //-----------------------------------------------------------------------------------
  private Number Debye( double x, params object[] list )
  {

   bool usePrj = parameters.UseAplanaticCorrection;
   double r = (double)list[0];
   double z = (double)list[1];
   // x in 0..1 is scaled to the squared pupil coordinate; x = 0.25 and NAp = 1.2 give 0.36 for OPD
   // and √0.25·1.2 = 0.6 for the Bessel argument.
   Number I0 = cache.OPD(z, x * parameters.NAp * parameters.NAp, usePrj);
   double J0 = cache.J0(r, System.Math.Sqrt(x) * parameters.NAp);
   return I0 * J0;
  }

  //-----------------------------------------------------------------------------------
  private unsafe Number[] Debye( double[] x, params object[] list )
  {

   bool usePrj = parameters.UseAplanaticCorrection;
   double r = (double)list[0];
   double z = (double)list[1];
   // ScalarOPDArgumentCache also fills xNa and prj, so the J argument array and the aplanatic
   // factors come from the same pass.
   Number[] I = cache.OPD(z, cache.ScalarOPDArgumentCache(x), usePrj);
   double[] J = cache.J0(r, cache.ScalarJArgumentCache(x));
   int len = x.Length;
   Number[] result = new Number[len];
   fixed( double* jp = J )
   {
    fixed( Number* ip = I )
    {
     for( int i=0; i<len; i++ )
     {
      result[i] = ip[i] * jp[i];
     }
    }
   }
   return result;
  }

  /// <summary>
  /// Holds layer constants and per-node arrays for one parameter set; the arrays are replaced only
  /// when a key (array length, initDone, z or r) shows they are stale.
  /// </summary>
  sealed class Cache
  {

   /// <summary>
   /// Reciprocal squared indices (the …1 names) feed the √(1 − x/n²) terms of OPD, and the n·t
   /// products (ngtg, nsts, ngDtgD, niDtiD) weight them.
   /// </summary>
   private double nsts, ni;
   private double ng1, nsts1, ni1, ngtg, ngD1, ngDtgD, niD1, niDtiD;

   /// <summary>
   /// z and tiz stay paired through the Z setter.
   /// </summary>
   private double z;
   /// <summary>
   /// Vacuum wavenumber 2π/W; k1 is this value times the first-layer index n1.
   /// </summary>
   private double k;
   /// <summary>
   /// The radius the Bessel arrays were last built for.
   /// </summary>
   private double r;
   private double k1;
   private double nA;
   private double a;
   private double ti;
   private double tiz;
   private double n1;
   private double n2;
   private double n3;
   private double aNa2;

   /// <summary>
   /// Built by the argument-cache and Bessel methods, and valid only for the node set they were
   /// made from.
   /// </summary>
   private double[] j0;
   private double[] j1;
   private double[] j2;
   private double[] sin1;
   private double[] t0;
   private double[] t1;
   private double[] t2;
   private double[] prj;
   private double[] xNa2;
   private double[] xNa;

   /// <summary>
   /// Phase factors for the last z, reused by the array OPD while z is unchanged.
   /// </summary>
   private Number[] opdC;
   private DiffractionParameters.Propagation direction;

   /// <summary>
   /// True once an argument-cache method has filled its arrays; Clear resets it.
   /// </summary>
   private bool initDone;
   private bool isScalar;
   /// <summary>
   /// Serialises writes into opdC and calls to the pupil function across the parallel strata.
   /// </summary>
   private object lockObj = new object();
   private PupilFunction pupilFunction;

   //--------------------------------------------------------------------------------
   public Cache( DiffractionParameters p, bool isScalar )
   {
    ng1 = 1 / (p.Ng * p.Ng);
    ngD1 = 1 / (p.NgD * p.NgD);
    ni1 = 1 / (p.Ni * p.Ni);
    niD1 = 1 / (p.NiD * p.NiD);
    nsts1 = 1 / (p.Ns * p.Ns);
    ngtg = p.Ng * p.Tg;
    nsts = p.Ns * p.Ts;
    ngDtgD = p.NgD * p.TgD;
    niDtiD = p.NiD * p.TiD;
    ni = p.Ni;
    // ti is Ni times the design thicknesses over their indices minus the actual ones; the Z setter
    // adds z and multiplies by ni again to give tiz, the immersion-layer weight in OPD.
    ti = p.Ni * (p.TgD / p.NgD + p.TiD / p.NiD - p.Ts / p.Ns - p.Tg / p.Ng);
    // Uses the setter, not the field, so tiz is valid for z = 0.
    Z =  0;
    k = 2* System.Math.PI / p.W;
    this.isScalar = isScalar;
    // Alpha is asin(NAp/NiD); NAp 1.4 and NiD 1.518 give about 1.174 rad. A ratio above 1 has no
    // arcsine, so π/4 is used instead.
    a = p.NAp / p.NiD <= 1 ? System.Math.Asin(p.NAp / p.NiD) : ( System.Math.PI / 4 );
    direction = p.Direction;
    n1 = p.Ni;
    n2 = p.Ng;
    n3 = p.Ns;
    initDone = false;
    k1 = k * n1;
    nA = p.NAp;
    // Lets OPD turn a scalar argument x·NAp² back into x·a for the scalar aplanatic factor.
    aNa2 = a / (nA * nA);
    pupilFunction = p.PupilFunction;
   }

   //--------------------------------------------------------------------------------
   public double Alpha
   {

    get
    {
     return a;
    }
   }

   //--------------------------------------------------------------------------------
   private double Z
   {

    get
    {
     return z;
    }
    set
    {
     z = value;
     tiz = ni * (ti + value);
    }
   }

   //--------------------------------------------------------------------------------
   public void Clear()
   {

     // Drops every node array but keeps layer constants, r and z; the next array call rebuilds
     // because initDone is false and opdC and the Bessel arrays are null.
     j0 = j1 = j2 =
     t0 = t1 = t2 =
     sin1 = prj = 
     xNa2 =
     xNa = null;
     
    opdC = null;
    initDone = false;
   }

   //--------------------------------------------------------------------------------
   public double[] ScalarJArgumentCache( double[] x )
   {

    // A cache hit requires more than one node and a finished build; single nodes always recompute.
    if( x.Length > 1 && initDone )
    {
     return xNa;
    }
    ScalarOPDArgumentCache(x);
    return xNa;
   }

   //--------------------------------------------------------------------------------
   public double[] ScalarOPDArgumentCache( double[] x )
   {

    // Marks the cache scalar, which selects the scalar aplanatic factor in the single-point OPD.
    isScalar = true;
    if( x.Length > 1 && initDone )
    {
     return xNa2;
    }
    int len = x.Length;
    xNa2 = new double[len];
    xNa = new double[len];
    prj = new double[len];
    double nA2 = nA*nA;
    for( int i=0; i<len; i++ )
    {
     double xx = x[i];
     xNa2[i] = xx * nA2;
     // Treats x as a linear fraction of Alpha; x = 0.5 with a = 1.0 gives √cos 0.5 ≈ 0.937.
     prj[i] = System.Math.Sqrt(System.Math.Cos(xx * a));
     xNa[i] = System.Math.Sqrt(xx) * nA;
    }
    initDone = true;
    return xNa2;
   }

   //--------------------------------------------------------------------------------
   public double[] VectorJArgumentCache( double[] x )
   {

    if( x.Length > 1 && initDone )
    {
     return sin1;
    }
    VectorOPDArgumentCache(x);
    return sin1;
   }

   //--------------------------------------------------------------------------------
   public double[] VectorOPDArgumentCache( double[] x )
   {

    isScalar = false;
    if( x.Length > 1 && initDone )
    {
     return xNa2;
    }

    bool inv = direction == DiffractionParameters.Propagation.FromSample;
    int len = x.Length;
    sin1 = new double[len];
    t0 = new double[len];
    t1 = new double[len];
    t2 = new double[len];
    prj = new double[len];
    xNa2 = new double[len];

    for( int i=0; i<len; i++ )
    {
     double sin = System.Math.Sin(x[i]);
     // Snell's law into layers n2 and n3; clamping to 1 keeps cos2 and cos3 at 0 past the critical
     // angle instead of NaN.
     double snA1 = sin * n1 / n2;
     double snA2 = sin * n1 / n3;

     if( snA1 > 1.0 )
     {
      snA1 = 1.0;
     }
     if( snA2 > 1.0 )
     {
      snA2 = 1.0;
     }

     double cos1 = Math.Sqrt(1 - sin * sin);
     double cos2 = Math.Sqrt(1 - snA1 * snA1);
     double cos3 = Math.Sqrt(1 - snA2 * snA2);
     prj[i] = inv ? 1/System.Math.Sqrt(cos1) : System.Math.Sqrt(cos1);
     double n1cos1 = cos1 * n1;
     double n2cos2 = cos2 * n2;
     double n3cos3 = cos3 * n3;
     // This local k1 hides the field and is zero when cos3 is zero, which zeroes t0..t2 for that
     // node; the leading index·cos factor depends on direction.
     double k1 = cos3 == 0 ? 0 : (inv ? n3cos3 : n1cos1) * 4 * n2cos2;
     double kn = k1 / ((n1cos1+n2cos2) * (n2cos2+n3cos3));
     double k2 = k1 / ((cos2*n1 + cos1*n2) * (cos3*n2 + cos2*n3));
     // With n1 = n2 = n3 = 1.5, sin 0.6, cos 0.8 and the non-FromSample direction: k1 = 5.76, kn =
     // k2 = 1, so t0 = 1.08, t1 = 0.36, t2 = 0.12.
     t0[i] = (kn + k2 * cos3) * sin;
     t1[i] = k2 * snA2 * sin;
     t2[i] = (kn - k2 * cos3) * sin;
     double f = n1 * sin;
     // (n1 sin θ)², the same squared-pupil quantity the scalar path stores; n1 = 1.5 and sin θ =
     // 0.6 give 0.81.
     xNa2[i] = f*f;
     sin1[i] = sin;
    }
    initDone = true;
    return xNa2;
   }

   //--------------------------------------------------------------------------------
   public Number OPD( double z, double x, bool applyAplanaticProjection )
   {

    // Sets tiz for this z before the sum.
    Z = z;
    double n1x = ng1 * x;
    double nD1x = ngD1 * x;
    double i1x = ni1 * x;
    double iD1x = niD1 * x;
    double s1x = nsts1 * x;
    // Five layer terms, each an n·t weight times IpMath.Sqrt(1 − x/n²), summed and scaled by k to
    // give the phase passed to IpMath.ExpI.
    Number opd = (ngtg * IpMath.Sqrt(1-n1x) - ngDtgD * IpMath.Sqrt(1-nD1x) + tiz * IpMath.Sqrt(1 - i1x) -
              niDtiD * IpMath.Sqrt(1-iD1x) + nsts * IpMath.Sqrt(1-s1x)) * k;
    Number result = IpMath.ExpI(opd);
    if( pupilFunction != null )
    {
     result *= pupilFunction(System.Math.Sqrt(x) / nA);
    }
    if( applyAplanaticProjection )
    {
     // Scalar mode uses √cos(x·aNa2). Vector mode uses the reciprocal fourth root of 1 − x/n1²,
     // which is 1/√cos θ for x = (n1 sin θ)², when propagating FromSample, and √cos θ otherwise.
     double aa = isScalar ? System.Math.Sqrt(System.Math.Cos(x*aNa2)) : (direction == DiffractionParameters.Propagation.FromSample ? 1/System.Math.Sqrt(Math.Sqrt(1 - x/(n1*n1))) : System.Math.Sqrt(Math.Sqrt(1 - x/(n1*n1))));
     result.Re *= aa;
     result.Im *= aa;
    }
    return result;
   }

   //--------------------------------------------------------------------------------
   public unsafe Number[] OPD( double z, double[] x, bool applyAplanaticProjection )
   {
    // A single node bypasses the cache and leaves opdC untouched.
    if( x.Length == 1 )
    {
     return new Number[]{OPD(z, x[0], applyAplanaticProjection)};
    }
    // Reuse is keyed on z only, so it assumes the same node array as the last build, which holds
    // when the argument caches return their stored arrays.
    if( x.Length > 1 && opdC != null && Z == z )
    {
     return opdC;
    }
    Z = z; // calls the setter and hence precomputes tiz
    int size = x.Length;
    opdC = new Number[size];
    // Each processor takes one stratum and the last also takes the remainder; 21 nodes on 4
    // processors give [0,5), [5,10), [10,15) and [15,21).
    int stratumSize = size / Environment.ProcessorCount;
    double ng1 = this.ng1;
    double ngD1 = this.ngD1;
    double ni1 = this.ni1;
    double niD1 = this.niD1;
    double nsts1 = this.nsts1;
    double ngtg = this.ngtg;
    double ngDtgD = this.ngDtgD;
    double tiz = this.tiz;
    double niDtiD = this.niDtiD;
    double nsts = this.nsts;
    double k = this.k;
    double na = nA;

    System.Threading.Tasks.Parallel.For(0, Environment.ProcessorCount, (i) =>
    {
     int start = i * stratumSize;
     int end = i != (Environment.ProcessorCount - 1) ? start + stratumSize : size;
     fixed( double* xp = x )
     {
      fixed( Number* rp = opdC )
      {
       for( int j=start; j<end; j++ )
       {
        double xj = xp[j];
        double n1x = ng1 * xj;
        double nD1x = ngD1 * xj;
        double i1x = ni1 * xj;
        double iD1x = niD1 * xj;
        double s1x = nsts1 * xj;
        Number opd = (ngtg * IpMath.Sqrt(1 - n1x) - ngDtgD * IpMath.Sqrt(1 - nD1x) + tiz * IpMath.Sqrt(1 - i1x) -
                  niDtiD * IpMath.Sqrt(1 - iD1x) + nsts * IpMath.Sqrt(1 - s1x)) * k;
        lock( lockObj )
        {
         rp[j] = IpMath.ExpI(opd);
         if( pupilFunction != null )
         {
          rp[j] *= pupilFunction(System.Math.Sqrt(xj) / na);
         }
        }
       }
       lock( lockObj )
       {
        // prj comes from the preceding argument-cache call; when it is null the projection is
        // skipped.
        if( applyAplanaticProjection && prj != null )
        {
         fixed( double* pp = prj )
         {
          for( int j=start; j<end; j++ )
          {
           rp[j] *= pp[j];
          }
         }
        }
       }
      }
     }
    });
    return opdC;
   }

   //--------------------------------------------------------------------------------
   public double J0( double r, double x )
   {

    // x is √x·NAp from Debye, so the Bessel argument is r·k·x.
    double z = r * k;
    return Bessel.J0(z * x);
   }

   //--------------------------------------------------------------------------------
   public unsafe double[] J0( double r, double[] x )
   {

    // Keyed on r only; the node set is assumed unchanged since the last build, as with the OPD
    // cache.
    if( x.Length > 1 && j0 != null && this.r == r )
    {
     return j0;
    }
    this.r = r;
    double k = r * this.k;
    int len = x.Length;
    j0 = new double[len];
    fixed( double* rp = j0, xp = x )
    {
     for( int i=0; i<len; i++ )
     {
      rp[i] = Bessel.J0(k * xp[i]);
     }
    }
    return j0;
   }

   //--------------------------------------------------------------------------------
   public double[] Jn( double r, double x )
   {

    // Without vectorial weights there is nothing to scale, so all three terms are 0.
    if( t0 == null || t1 == null || t2 == null )
    {
     return new double[3];
    }
    // x is sin θ here; only index 0 of t0..t2 is read, the single entry left by the last one-node
    // argument-cache call.
    double test = r * x * k1;
    return new double[]{Bessel.J0(test) * t0[0],
                        Bessel.J1(test) * t1[0],
                        Bessel.J2(test) * t2[0]};

   }

   //--------------------------------------------------------------------------------
   public unsafe double[][] Jn( double r, double[] x )
   {

    // Keyed on r; j0 is also written by the scalar J0 array, which is why a Theory change replaces
    // the cache.
    if( x.Length > 1 && j0 != null && j1 != null && j2 != null && this.r == r )
    {
     return new double[][]{j0, j1, j2};
    }

    this.r = r;
    double znr = r * k1;
    int len = x.Length;
    j0 = new double[len];
    j1 = new double[len];
    j2 = new double[len];
    // t0..t2 must already hold one weight per node, so VectorOPDArgumentCache has to run first for
    // this node set.
    fixed( double* p0 = j0, p1 = j1, p2 = j2, t0p = t0, t1p = t1, t2p = t2, xp = x )
    {
     for( int i=0; i<len; i++ )
     {
      double arg = znr * xp[i];
      p0[i] = Bessel.J0(arg) * t0p[i];
      p1[i] = Bessel.J1(arg) * t1p[i];
      p2[i] = Bessel.J2(arg) * t2p[i];
     }
    }

    return new double[][]{j0, j1, j2};
   }

  }
 }
}
