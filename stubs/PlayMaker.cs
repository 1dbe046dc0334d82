// Stand-in for PlayMaker (HutongGames.PlayMaker): the FSM that enters a state of actions, updates it each frame and leaves it on an event, its variables and the inspector's attributes.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class ActionCategoryAttribute : Attribute
	{
		public ActionCategoryAttribute(string category)
		{
		}
	}

	public class ActionSectionAttribute : Attribute
	{
		public ActionSectionAttribute(string section)
		{
		}
	}

	public class TooltipAttribute : Attribute
	{
		public TooltipAttribute(string text)
		{
		}
	}

	public class RequiredFieldAttribute : Attribute
	{
	}

	public enum UIHint
	{
		Description,
		Variable,
		TextArea,
		FsmTexture
	}

	public class UIHintAttribute : Attribute
	{
		public UIHintAttribute(UIHint hint)
		{
		}
	}

	public abstract class NamedVariable
	{
		public abstract object RawValue { get; }
	}

	public class FsmVariable<T> : NamedVariable
	{
		public T Value;

		public override object RawValue
		{
			get { return Value; }
		}
	}

	public class FsmString : FsmVariable<string>
	{
		public FsmString()
		{
			Value = "";
		}

		public static implicit operator FsmString(string value)
		{
			return new FsmString { Value = value };
		}
	}

	public class FsmInt : FsmVariable<int>
	{
		public static implicit operator FsmInt(int value)
		{
			return new FsmInt { Value = value };
		}
	}

	public class FsmTexture : FsmVariable<Texture>
	{
	}

	public class FsmArray : NamedVariable
	{
		object[] values = new object[0];

		public override object RawValue
		{
			get { return values; }
		}

		public int Length
		{
			get { return values.Length; }
		}

		public void Resize(int newLength)
		{
			Array.Resize(ref values, newLength);
		}

		public void Set(int index, object value)
		{
			values[index] = value;
		}

		public object Get(int index)
		{
			return values[index];
		}
	}

	public class FsmEvent
	{
		public readonly string Name;

		public FsmEvent(string name)
		{
			Name = name;
		}
	}

	public abstract class FsmStateAction
	{
		public Fsm Fsm { get; set; }

		public virtual void Reset()
		{
		}

		public virtual void OnEnter()
		{
		}

		public virtual void OnUpdate()
		{
		}

		public virtual void OnExit()
		{
		}

		public void StartCoroutine(IEnumerator routine)
		{
			Fsm.Owner.StartCoroutine(routine);
		}
	}

	public class Fsm
	{
		public MonoBehaviour Owner;
		public FsmEvent SentEvent;
		FsmStateAction[] state;

		public void Enter(params FsmStateAction[] actions)
		{
			foreach (FsmStateAction action in actions)
			{
				foreach (FieldInfo field in action.GetType().GetFields())
				{
					if (field.GetValue(action) == null && field.FieldType.IsSubclassOf(typeof(NamedVariable)))
					{
						field.SetValue(action, Activator.CreateInstance(field.FieldType));
					}
				}
				action.Fsm = this;
			}
			SentEvent = null;
			state = actions;
			Run(action => action.OnEnter());
		}

		/// <summary>
		/// Records the event and exits the state without moving on to any next state, where
		/// PlayMaker would follow the state's transition for that event.
		/// </summary>
		public void Event(FsmEvent fsmEvent)
		{
			if (state != null)
			{
				SentEvent = fsmEvent;
				FsmStateAction[] left = state;
				state = null;
				Array.ForEach(left, action => action.OnExit());
			}
		}

		internal void Run(Action<FsmStateAction> step)
		{
			FsmStateAction[] running = state;
			foreach (FsmStateAction action in running ?? new FsmStateAction[0])
			{
				if (state == running)
				{
					step(action);
				}
			}
		}
	}
}

public class PlayMakerFSM : MonoBehaviour
{
	public readonly HutongGames.PlayMaker.Fsm Fsm = new HutongGames.PlayMaker.Fsm();

	void Awake()
	{
		Fsm.Owner = this;
	}

	void Update()
	{
		Fsm.Run(action => action.OnUpdate());
	}
}
