// Stand-ins for UnityEngine.Rigidbody, ForceMode, the joints (Joint, CharacterJoint) and
// SoftJointLimit (Unity engine). There is no physics world here: nothing moves a body. A body keeps
// its settings and velocities; a force applied to a body that is not kinematic changes its velocity
// as the engine's force modes say (torques are inert: there is no inertia tensor here). Its position
// is its transform's.
namespace UnityEngine
{
	public sealed class Rigidbody : Component
	{
		[SerializeField] float m_Mass = 1f;
		[SerializeField] float m_Drag;
		[SerializeField] float m_AngularDrag = 0.05f;
		[SerializeField] bool m_UseGravity = true;
		[SerializeField] bool m_IsKinematic;
		[SerializeField] bool m_DetectCollisions = true;
		Vector3 linearVelocity;
		Vector3 spin;

		public float mass {
			get { return m_Mass; }
			set { m_Mass = value; }
		}

		public float drag {
			get { return m_Drag; }
			set { m_Drag = value; }
		}

		public float angularDrag {
			get { return m_AngularDrag; }
			set { m_AngularDrag = value; }
		}

		public bool useGravity {
			get { return m_UseGravity; }
			set { m_UseGravity = value; }
		}

		public bool isKinematic {
			get { return m_IsKinematic; }
			set { m_IsKinematic = value; }
		}

		public bool detectCollisions {
			get { return m_DetectCollisions; }
			set { m_DetectCollisions = value; }
		}

		public Vector3 velocity {
			get { return linearVelocity; }
			set { linearVelocity = value; }
		}

		public Vector3 angularVelocity {
			get { return spin; }
			set { spin = value; }
		}

		public Vector3 position {
			get { return transform.position; }
			set { transform.position = value; }
		}

		// The centre of mass in world space: the body's origin (no collider shapes are weighed here).
		public Vector3 worldCenterOfMass {
			get { return transform.position; }
		}

		// The force's linear part changes the velocity; its turning part is inert.
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
		{
			if (m_IsKinematic) {
				return;
			}
			switch (mode) {
			case ForceMode.Force:
				linearVelocity += force / m_Mass * Time.fixedDeltaTime;
				break;
			case ForceMode.Acceleration:
				linearVelocity += force * Time.fixedDeltaTime;
				break;
			case ForceMode.Impulse:
				linearVelocity += force / m_Mass;
				break;
			case ForceMode.VelocityChange:
				linearVelocity += force;
				break;
			}
		}

		public void AddRelativeTorque(Vector3 torque)
		{
		}
	}

	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	public class Joint : Component
	{
		[SerializeField] Rigidbody m_ConnectedBody;
		[SerializeField] Vector3 m_Anchor;
		[SerializeField] Vector3 m_Axis = Vector3.right;
		[SerializeField] Vector3 m_ConnectedAnchor;

		public Rigidbody connectedBody {
			get { return m_ConnectedBody; }
			set { m_ConnectedBody = value; }
		}

		public Vector3 anchor {
			get { return m_Anchor; }
			set { m_Anchor = value; }
		}

		public Vector3 axis {
			get { return m_Axis; }
			set { m_Axis = value; }
		}

		public Vector3 connectedAnchor {
			get { return m_ConnectedAnchor; }
			set { m_ConnectedAnchor = value; }
		}
	}

	// A ragdoll joint; like the engine's, it needs a Rigidbody on its object.
	[RequireComponent(typeof(Rigidbody))]
	public class CharacterJoint : Joint
	{
		[SerializeField] Vector3 m_SwingAxis = Vector3.up;
		[SerializeField] SoftJointLimit m_LowTwistLimit;
		[SerializeField] SoftJointLimit m_HighTwistLimit;
		[SerializeField] SoftJointLimit m_Swing1Limit;
		[SerializeField] SoftJointLimit m_Swing2Limit;

		public Vector3 swingAxis {
			get { return m_SwingAxis; }
			set { m_SwingAxis = value; }
		}

		public SoftJointLimit lowTwistLimit {
			get { return m_LowTwistLimit; }
			set { m_LowTwistLimit = value; }
		}

		public SoftJointLimit highTwistLimit {
			get { return m_HighTwistLimit; }
			set { m_HighTwistLimit = value; }
		}

		public SoftJointLimit swing1Limit {
			get { return m_Swing1Limit; }
			set { m_Swing1Limit = value; }
		}

		public SoftJointLimit swing2Limit {
			get { return m_Swing2Limit; }
			set { m_Swing2Limit = value; }
		}
	}

	/// <summary>
	/// A joint's angle limit in degrees.
	/// </summary>
	public struct SoftJointLimit
	{
	}
}
