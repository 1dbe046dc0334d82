using System;
using System.Reflection;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

//The start: plays Unity's and PlayMaker's part for one action, as the designer and PlayMaker would
public static class Program
{
	//One state holding the action on a new FSM, each FsmEvent field wired to an event of its own name; frames played until an event is sent
	public static FsmEvent Play(FsmStateAction action)
	{
		// Each FsmEvent field gets an event named after the field, so the caller can tell which
		// one was sent by its name, e.g. successEvent.
		foreach(FieldInfo field in action.GetType().GetFields())
		{
			if(field.FieldType == typeof(FsmEvent))
			{
				field.SetValue(action, new FsmEvent(field.Name));
			}
		}
		// AddComponent runs Awake, which sets the FSM's Owner; this has to happen before Enter,
		// because actions may start coroutines through it.
		PlayMakerFSM fsm = new GameObject("FSM").AddComponent<PlayMakerFSM>();
		fsm.Fsm.Enter(action);
		// Stops after 1000 frames, so an action that never sends an event makes Play return null.
		for(int frame = 0; frame < 1000 && fsm.Fsm.SentEvent == null; frame++)
		{
			Engine.PlayFrame();
		}
		return fsm.Fsm.SentEvent;
	}

	//dotnet run --project example -- <action> [field=value ...]
	public static void Main(string[] args)
	{
		// The lookup is in the assembly that holds GraphHelper; passing true makes an unknown name
		// throw rather than give null.
		Type type = typeof(GraphHelper).Assembly.GetType("HutongGames.PlayMaker.Actions." + args[0], true);
		FsmStateAction action = (FsmStateAction)Activator.CreateInstance(type);
		// Reset runs first, so the field=value arguments override its defaults.
		action.Reset();
		for(int i = 1; i < args.Length; i++)
		{
			// Splits only at the first '=', so a value may itself hold '='.
			string[] pair = args[i].Split('=', 2);
			FieldInfo field = type.GetField(pair[0]);
			if(field.FieldType == typeof(FsmString))
			{
				field.SetValue(action, (FsmString)pair[1]);
			}
			else if(field.FieldType == typeof(FsmInt))
			{
				field.SetValue(action, (FsmInt)int.Parse(pair[1]));
			}
			else
			{
				// Any other field type is parsed as an enum, e.g. sendTo=AppUser.
				field.SetValue(action, Enum.Parse(field.FieldType, pair[1]));
			}
		}

		FsmEvent sent = Play(action);
		Console.WriteLine("event: " + (sent == null ? "none sent" : sent.Name));
		foreach(FieldInfo field in type.GetFields())
		{
			NamedVariable variable = field.GetValue(action) as NamedVariable;
			if(variable != null && variable.RawValue is object[] items)
			{
				for(int i = 0; i < items.Length; i++)
				{
					Console.WriteLine(field.Name + "[" + i + "]: " + Text(items[i]));
				}
			}
			else if(variable != null)
			{
				Console.WriteLine(field.Name + ": " + Text(variable.RawValue));
			}
		}
	}

	public static object Text(object value)
	{
		UnityEngine.Object texture = value as UnityEngine.Object;
		// Unity objects are printed by name.
		return texture == null ? value : texture.name;
	}
}
