using UnityEngine;

public class PointMass
{
	//public:
	public Vector3 mPosition;
	public Vector3 mVelocity;
	/// <summary>
	/// An inverse mass of zero makes applyForce do nothing, which pins the point. The default
	/// constructor sets it this way.
	/// </summary>
	public float mInverseMass;

	//protected:
	protected Vector3 mAcceleration;
	protected float mDamping;

	public PointMass()
	{
		mAcceleration = Vector3.zero;
        	mDamping = 0.98f;
        mPosition = Vector3.zero;
        mVelocity = Vector3.zero;
        mInverseMass = 0.0f;
	}

	// this is the usual constructor that you will want to use
	public PointMass(Vector3 position, float invMass)
	{
		mAcceleration = Vector3.zero;
        mDamping = 0.98f;
        mPosition = position;
        mVelocity = Vector3.zero;
        mInverseMass = invMass;
	}

	// applyForce(Vector3 ) lets you apply a force to the PointMass that 
	// will be applied during the next simulation step. it does not 
	// remember them beyond one timestep. To leave a force active for 
	// a prolonged period of time, call applyForce(Vector3 ) from 
	// within your main loop.
	public void applyForce(Vector3 force)
	{
	    // Forces build up until the next update. No deltaTime is applied, so each step is one
	    // fixed tick.
	    mAcceleration += force * mInverseMass;
	}

	// increaseDamping() allows you to modify the damping per simulation 
	// step. By default, there is a small amount of damping applied, 
	// so that a PointMass becomes stationary over time, rather than 
	// oscillating indefinitely. If you are having stability problems, 
	// try increasing the damping a little bit.
	public void increaseDamping(float factor)
	{
		mDamping *= factor;
	}

	// update() advances the PointMass by one simulation step and 
	// resets the damping to its default value.
	public void update()
	{
    	mVelocity += mAcceleration;
    	mPosition += mVelocity;
    	mAcceleration = Vector3.zero;
    	// Speeds below about 0.001 per step are snapped to zero so the mass settles instead of
    	// drifting.
    	if (mVelocity.sqrMagnitude < 1.0000001e-06f)
		{
			mVelocity = Vector3.zero;
		}
    	// Damping is applied after the move, so it only slows the next step.
    	mVelocity *= mDamping;
    	// The reset makes increaseDamping last for a single step.
    	mDamping = 0.98f;
    }

}
