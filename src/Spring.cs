/*
 * Links two point masses with a one-sided spring that pulls them together only when stretched past
 * its rest length.
 */
using UnityEngine;

public class Spring
{
	public PointMass mEnd1;
	public PointMass mEnd2;

	public float mTargetLength;
	public float mStiffness;
	public float mDamping;

	public Spring(PointMass end1, PointMass end2, float stiffness, float damping)
	{
		mEnd1 = end1;
		mEnd2 = end2;
		// A 10-unit starting gap gives a rest length of 9.5, so the spring starts under tension.
		mTargetLength = Vector3.Distance(mEnd1.mPosition, mEnd2.mPosition) * .95f;
		mStiffness = stiffness;
		mDamping = damping;
	}

	public void update()
	{
		Vector3 x = mEnd1.mPosition - mEnd2.mPosition;
		float length = x.magnitude;
		if (length > mTargetLength)
		{
			x = (x / length) * (length - mTargetLength);
			Vector3 dv = mEnd2.mVelocity - mEnd1.mVelocity;
			Vector3 force = mStiffness * x - dv * mDamping;

			mEnd1.applyForce(-force);
			mEnd2.applyForce(force);
		}
	}
}
