// Stand-in for Unity's engine (UnityEngine): live objects, resources, coroutines and frames, the web read from WEB_ROOT, the log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		public static Object Instantiate(Object original)
		{
			GameObject prefab = (GameObject)original;
			GameObject copy = new GameObject(prefab.name + "(Clone)");
			foreach (MonoBehaviour component in prefab.components)
			{
				// Only component types are copied, with fresh fields, whereas Unity's Instantiate
				// also copies serialized field values and child objects.
				copy.AddComponent(component.GetType());
			}
			return copy;
		}
	}

	public class GameObject : Object
	{
		internal readonly List<MonoBehaviour> components = new List<MonoBehaviour>();
		readonly bool live;

		public GameObject(string name) : this(name, true)
		{
		}

		internal GameObject(string name, bool live)
		{
			this.name = name;
			this.live = live;
			if (live)
			{
				Engine.scene.Add(this);
			}
		}

		public static GameObject Find(string name)
		{
			return Engine.scene.Find(go => go.name == name);
		}

		public T AddComponent<T>() where T : MonoBehaviour
		{
			return (T)AddComponent(typeof(T));
		}

		public MonoBehaviour AddComponent(Type type)
		{
			MonoBehaviour component = (MonoBehaviour)Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			if (live)
			{
				component.Call("Awake");
			}
			return component;
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}
	}

	public class MonoBehaviour : Object
	{
		public GameObject gameObject;

		public void StartCoroutine(IEnumerator routine)
		{
			if (routine.MoveNext())
			{
				Engine.coroutines.Add(routine);
			}
		}

		internal void Call(string method)
		{
			GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
		}
	}

	public static class Engine
	{
		internal static readonly List<GameObject> scene = new List<GameObject>();
		internal static readonly List<IEnumerator> coroutines = new List<IEnumerator>();

		public static void PlayFrame()
		{
			foreach (GameObject go in scene.ToArray())
			{
				foreach (MonoBehaviour component in go.components.ToArray())
				{
					component.Call("Update");
				}
			}
			foreach (IEnumerator routine in coroutines.ToArray())
			{
				// Each routine resumes once per frame, whatever it yielded, where Unity waits on
				// the yielded value, such as a WWW download or WaitForEndOfFrame.
				if (!routine.MoveNext())
				{
					coroutines.Remove(routine);
				}
			}
		}

		public static void Clear()
		{
			scene.Clear();
			coroutines.Clear();
		}
	}

	public static class Resources
	{
		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = AppDomain.CurrentDomain.GetAssemblies()
				.Where(assembly => assembly.GetReferencedAssemblies().Any(reference => reference.Name == "Stubs"))
				.SelectMany(assembly => assembly.GetTypes())
				.FirstOrDefault(t => t.Name == path && t.IsSubclassOf(typeof(MonoBehaviour)));
			if (type == null)
			{
				return null;
			}
			GameObject prefab = new GameObject(path, false);
			prefab.AddComponent(type);
			return prefab;
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine(message);
		}
	}

	public enum RuntimePlatform
	{
		LinuxPlayer,
		Android,
		IPhonePlayer
	}

	public static class Application
	{
		public static bool isEditor
		{
			get { return false; }
		}

		public static RuntimePlatform platform
		{
			get { return Enum.Parse<RuntimePlatform>(Environment.GetEnvironmentVariable("UNITY_PLATFORM") ?? "LinuxPlayer"); }
		}
	}

	public class WaitForEndOfFrame
	{
	}

	public class Texture : Object
	{
	}

	public class Texture2D : Texture
	{
	}

	public class WWW
	{
		public readonly string error;
		public readonly Texture2D texture;

		public WWW(string url)
		{
			Uri uri = new Uri(url);
			string file = Path.Combine(Environment.GetEnvironmentVariable("WEB_ROOT") ?? "stubs/web", uri.Host + uri.AbsolutePath);
			if (File.Exists(file))
			{
				texture = new Texture2D { name = url };
			}
			else
			{
				error = "404 Not Found: " + url;
			}
		}
	}
}
