/*
 * Two value types that each hold three collision coefficients. MaterialPairProperties stores
 * restitution and static and dynamic friction for a pair of materials. MaterialProperties stores
 * elasticity and static and dynamic roughness for a single body. The constructors only copy their
 * arguments, and Unset returns a value with all three fields at zero.
 */
namespace JigLibX.Collision
{
    /// <summary>
    /// The material pair properties define how two materials react in a collision. 
    /// </summary>
    public struct MaterialPairProperties
    {
	    /// <summary>
	    /// Factor of returning energy after a collision.
	    /// </summary>
	    public float Restitution;
	    /// <summary>
	    /// Factor of resisting to start a sliding movement.
	    /// </summary>
	    public float StaticFriction;
	    /// <summary>
	    /// Factor of resisting a sliding movement.
	    /// </summary>
	    public float DynamicFriction;
	    /// <summary>
	    /// Constructor of MaterialPairProperties
	    /// </summary>
	    /// <param name="r">Restitution factor.</param>
	    /// <param name="sf">Static friction factor.</param>
	    /// <param name="df">dynamic friction factor.</param>
	    public MaterialPairProperties(float r, float sf, float df)
	    {
		    // The arguments come in the order restitution, static, dynamic; each one is copied to
		    // its own field, whatever order the assignments are in.
		    this.Restitution = r;
		    this.DynamicFriction = df;
		    this.StaticFriction = sf;
	    }
    };

    /// <summary>
    /// MaterialProperties class holds the properties that define how a body react
    /// when it collides with another body. This is an expansion of the MaterialPairProperties
    /// since it is per BODY rather than per material type. The collision system factors
    /// in two material properties to determine a collision response.
    /// </summary>
    public struct MaterialProperties
    {
	    /// <summary>
	    /// A set of no properties.
	    /// </summary>
	    public static MaterialProperties Unset
	    {
            // A new default struct is built on every get, so all three fields are zero.
            get
            {
                MaterialProperties result = new MaterialProperties();
                return(result);
            }
	    }
	    /// <summary>
	    /// Constructor of MaterialProperties
	    /// </summary>
	    public MaterialProperties(float e, float sr, float dr)
	    {
            // A C# struct constructor must assign every field before returning, so all three are
            // set here.
            this.Elasticity = e;
            this.StaticRoughness = sr;
		    this.DynamicRoughness = dr;
	    }
	    /// <summary>
	    /// Bounciness or restitution of the body (0.0f..1.0f).
        /// Determines how quickly/slow velocity is lost and regained during a collision.
	    /// </summary>
	    public float Elasticity;
	    /// <summary>
	    /// Holds the value of how hard it is to start sliding while in contact.
	    /// </summary>
	    public float StaticRoughness;
	    /// <summary>
	    /// Holds the value of how hard it is to keep sliding while in contact.
	    /// </summary>
	    public float DynamicRoughness;
    };
    

}
