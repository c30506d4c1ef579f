/*
 * JScheduler keeps a list of JScheduledEvent objects and adds Time.deltaTime to each on every
 * Update. An event runs once its elapsed time reaches its interval: a one-shot leaves the list
 * first, and a repeating one restarts from zero. Stop only marks an event, and the next Update
 * removes it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zensator
{
	/// <summary>
	/// A scheduled action: once after a delay, or again every interval (every frame for 0).
	/// </summary>
	public class JScheduledEvent
	{
		public float	_interval;
		public bool		_repeat;
		public Action	_action;
		public float	_elapsed;
		public bool		_stopped;

		public void Stop() => _stopped = true;

		public void Repeat()
		{
			_repeat		= true;
			_elapsed	= 0.0f;
			if (_stopped)
			{
				_stopped = false;
				// Re-adding goes through JScheduler.Instance, which Awake sets, so Repeat after a
				// stop needs the scheduler to have woken.
				JScheduler.Instance.Add(this);
			}
		}
	}

	/// <summary>
	/// The scene's scheduler, run on the frame's scaled time.
	/// </summary>
	public class JScheduler : MonoBehaviour
	{
		public static JScheduler	Instance;

		List<JScheduledEvent>		_events		= new List<JScheduledEvent>();

		public void Awake()
		{
			Instance = this;
		}

		public JScheduledEvent Schedule(float delay, Action action) => Add(new JScheduledEvent() { _interval = delay, _action = action });

		public JScheduledEvent Repeat(float interval, Action action) => Add(new JScheduledEvent() { _interval = interval, _action = action, _repeat = true });

		public JScheduledEvent Add(JScheduledEvent scheduled_event)
		{
			// Adding the same event twice leaves it in the list once.
			if (!_events.Contains(scheduled_event))
				_events.Add(scheduled_event);
			return scheduled_event;
		}

		public void Update()
		{
			// A copy is looped over, so actions may add or stop events while the loop runs.
			foreach (var scheduled_event in _events.ToArray())
			{
				if (scheduled_event._stopped)
				{
					_events.Remove(scheduled_event);
					continue;
				}

				scheduled_event._elapsed += Time.deltaTime;
				if (scheduled_event._elapsed < scheduled_event._interval)
					continue;

				// Leftover time is dropped: with an interval of 1, an elapsed time of 1.03 goes to
				// 0, not 0.03. An interval of 0 runs on every frame.
				scheduled_event._elapsed = 0.0f;
				if (!scheduled_event._repeat)
					_events.Remove(scheduled_event);

				scheduled_event._action();
			}
		}
	}
}
