// Stand-in for the Unity engine's value types and physics (UnityEngine): plain vector and rotation
// maths, and a small physics of box and sphere colliders, raycasts and falling bodies that stop on
// the colliders they come to touch. Only the members that the game and its host call.
using System;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Plain vector, rotation, plane, ray, rectangle and colour maths, plus a small physics:
	/// raycasts test the colliders that FindObjectsOfType returns and keep the nearest hit, and
	/// each Rigidbody step lets a sphere body fall under gravity until its next position comes
	/// within its radius of a collider that has no body, where it stops. The contact is kept
	/// between steps, so OnCollisionEnter goes out once for each new touch.
	/// </summary>
	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 down { get { return new Vector3(0, -1, 0); } }
		public float magnitude { get { return (float)Math.Sqrt(Dot(this, this)); } }
		public Vector3 normalized { get { return Normalize(this); } }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
		public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		public static Vector3 Normalize(Vector3 v)
		{
			float m = v.magnitude;
			return m > 1e-5f ? v / m : zero;
		}

		public override string ToString()
		{
			return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}
	}

	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

		// Rotates about z, then x, then y, with the angles in degrees.
		public static Quaternion Euler(Vector3 euler)
		{
			Vector3 h = euler * (Mathf.Deg2Rad / 2);
			float cx = (float)Math.Cos(h.x), sx = (float)Math.Sin(h.x), cy = (float)Math.Cos(h.y), sy = (float)Math.Sin(h.y), cz = (float)Math.Cos(h.z), sz = (float)Math.Sin(h.z);
			return new Quaternion(cy * sx * cz + sy * cx * sz, sy * cx * cz - cy * sx * sz, cy * cx * sz - sy * sx * cz, cy * cx * cz + sy * sx * sz);
		}

		// The angles of Euler back, each between -180 and 180 degrees.
		public Vector3 eulerAngles
		{
			get
			{
				// Unity gives each angle from 0 to 360 instead, so a tilt of -10 degrees there
				// reads 350.
				float ax = (float)Math.Asin(Math.Max(-1, Math.Min(1, 2 * (w * x - y * z))));
				float ay = (float)Math.Atan2(2 * (w * y + x * z), 1 - 2 * (x * x + y * y));
				float az = (float)Math.Atan2(2 * (w * z + x * y), 1 - 2 * (x * x + z * z));
				return new Vector3(ax, ay, az) * Mathf.Rad2Deg;
			}
		}

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			t = Math.Max(0, Math.Min(1, t));
			float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
			float sign = dot < 0 ? -1 : 1;
			dot *= sign;
			float wa = 1 - t, wb = t * sign;
			if (dot < 0.9995f)
			{
				double angle = Math.Acos(dot);
				wa = (float)(Math.Sin((1 - t) * angle) / Math.Sin(angle));
				wb = (float)(Math.Sin(t * angle) / Math.Sin(angle)) * sign;
			}
			Quaternion q = new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w);
			float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
		}
	}

	public struct Plane
	{
		public Vector3 normal;
		public float distance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			normal = Vector3.Normalize(inNormal);
			distance = -Vector3.Dot(normal, inPoint);
		}

		public float GetDistanceToPoint(Vector3 point)
		{
			return Vector3.Dot(normal, point) + distance;
		}
	}

	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = Vector3.Normalize(direction);
		}

		public Vector3 GetPoint(float distance)
		{
			return origin + direction * distance;
		}
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public static bool operator ==(Rect a, Rect b) { return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height; }
		public static bool operator !=(Rect a, Rect b) { return !(a == b); }

		public override string ToString()
		{
			return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a = 1)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color red { get { return new Color(1, 0, 0); } }
		public static Color green { get { return new Color(0, 1, 0); } }
		public static Color blue { get { return new Color(0, 0, 1); } }
		public static Color yellow { get { return new Color(1, 0.92f, 0.016f); } }
		public static Color white { get { return new Color(1, 1, 1); } }

		public override string ToString()
		{
			// Unity's Color.ToString always prints RGBA values; this stub names the five preset
			// colours instead, so red prints as red.
			string[] names = { "red", "green", "blue", "yellow", "white" };
			Color[] colors = { red, green, blue, yellow, white };
			int i = Array.IndexOf(colors, this);
			return i >= 0 ? names[i] : string.Format("RGBA({0}, {1}, {2}, {3})", r, g, b, a);
		}
	}

	public static class Mathf
	{
		public const float Deg2Rad = (float)(Math.PI / 180);
		public const float Rad2Deg = (float)(180 / Math.PI);
		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int i) { return Math.Abs(i); }
		public static float Max(float a, float b) { return Math.Max(a, b); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
	}

	public static class Random
	{
		static System.Random random = new System.Random();

		public static int seed { set { random = new System.Random(value); } }

		public static int Range(int min, int max)
		{
			return random.Next(min, max);
		}
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
		public Collider collider;
	}

	public class Collision
	{
		public Collider collider;
	}

	public abstract class Collider : Component
	{
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit { collider = this, distance = Hit(ray) };
			hitInfo.point = ray.GetPoint(hitInfo.distance);
			return hitInfo.distance <= distance && hitInfo.distance < float.PositiveInfinity;
		}

		// The distance along the ray to the first point on the collider, infinite for a miss.
		internal abstract float Hit(Ray ray);

		// The distance from a point to the collider, 0 inside it.
		internal abstract float Gap(Vector3 point);
	}

	/// <summary>
	/// An axis-aligned box: the stand-in ignores rotation.
	/// </summary>
	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		Vector3 Half(int i)
		{
			Vector3 s = transform.localScale;
			return new Vector3(size.x * s.x, size.y * s.y, size.z * s.z) / 2 * i;
		}

		internal override float Hit(Ray ray)
		{
			Vector3 c = transform.position + center - ray.origin, h = Half(1);
			float near = 0, far = float.PositiveInfinity;
			float[] o = { c.x, c.y, c.z }, e = { h.x, h.y, h.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
			for (int i = 0; i < 3; i++)
			{
				float t1 = (o[i] - e[i]) / d[i], t2 = (o[i] + e[i]) / d[i];
				if (d[i] == 0)
				{
					t1 = Math.Abs(o[i]) <= e[i] ? float.NegativeInfinity : float.PositiveInfinity;
					t2 = float.PositiveInfinity;
				}
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			return near <= far ? near : float.PositiveInfinity;
		}

		internal override float Gap(Vector3 point)
		{
			Vector3 c = transform.position + center, h = Half(1);
			Vector3 d = new Vector3(Math.Max(0, Math.Abs(point.x - c.x) - h.x), Math.Max(0, Math.Abs(point.y - c.y) - h.y), Math.Max(0, Math.Abs(point.z - c.z) - h.z));
			return d.magnitude;
		}
	}

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;

		/// <summary>
		/// Unity scales a sphere collider by the largest of its transform's scale axes; this stub
		/// reads only the x scale.
		/// </summary>
		internal float WorldRadius { get { return radius * transform.localScale.x; } }

		internal override float Hit(Ray ray)
		{
			Vector3 c = transform.position - ray.origin;
			float along = Vector3.Dot(c, ray.direction);
			float across = Vector3.Dot(c, c) - along * along;
			float r = WorldRadius;
			return across <= r * r && along >= 0 ? along - (float)Math.Sqrt(r * r - across) : float.PositiveInfinity;
		}

		internal override float Gap(Vector3 point)
		{
			return Math.Max(0, (point - transform.position).magnitude - WorldRadius);
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public bool isKinematic;
		Collider contact;

		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
		{
			Vector3 away = transform.position - explosionPosition;
			if (away.magnitude <= explosionRadius)
			{
				velocity += away.normalized * (explosionForce * (1 - away.magnitude / explosionRadius) * Time.fixedDeltaTime);
			}
		}

		/// <summary>
		/// A sphere body falls; one that would come to touch a collider without a body stops on it,
		/// and both objects get OnCollisionEnter when the touch is new.
		/// </summary>
		internal void Step()
		{
			SphereCollider sphere = GetComponent<SphereCollider>();
			if (isKinematic || sphere == null)
			{
				return;
			}
			velocity += Physics.gravity * Time.fixedDeltaTime;
			Vector3 next = transform.position + velocity * Time.fixedDeltaTime;
			Collider touched = Object.FindObjectsOfType(typeof(Collider)).Cast<Collider>().FirstOrDefault(c => c.rigidbody == null && c.Gap(next) <= sphere.WorldRadius);
			if (touched != null)
			{
				velocity = Vector3.zero;
			}
			if (touched == null || touched != contact)
			{
				transform.position = next;
				if (touched != null)
				{
					gameObject.SendMessage("OnCollisionEnter", new Collision { collider = touched });
					touched.SendMessage("OnCollisionEnter", new Collision { collider = sphere });
				}
			}
			contact = touched;
		}
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);

		/// <summary>
		/// The nearest hit among the active colliders on the layers of the mask.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = -1)
		{
			// The default mask of -1 takes every layer, while Unity's default skips the Ignore
			// Raycast layer.
			hitInfo = new RaycastHit { distance = float.PositiveInfinity };
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
			{
				RaycastHit hit;
				if ((layerMask & 1 << c.gameObject.layer) != 0 && c.Raycast(ray, out hit, distance) && hit.distance < hitInfo.distance)
				{
					hitInfo = hit;
				}
			}
			return hitInfo.collider != null;
		}

		internal static void Step()
		{
			foreach (Rigidbody body in Object.FindObjectsOfType(typeof(Rigidbody)))
			{
				body.Step();
			}
		}
	}
}
