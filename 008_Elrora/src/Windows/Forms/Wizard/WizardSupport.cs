using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Elrora.Windows.Forms.Wizard
{
	public class StepEventArgs : EventArgs
	{
		private WizardStep _step;

		public StepEventArgs(WizardStep step)
		{
			_step = step;
		}

		public WizardStep Step
		{
			get { return _step; }
		}
	}

	public class CancelStepEventArgs : CancelEventArgs
	{
		private WizardStep _step;

		public CancelStepEventArgs(WizardStep step)
		{
			_step = step;
		}

		public WizardStep Step
		{
			get { return _step; }
		}
	}

	/// <summary>
	/// The steps of a wizard by key. Adding a step hands it to the wizard.
	/// </summary>
	public class StepDictionary : IDisposable
	{
		private Wizard _wizard;
		private Hashtable _steps = new Hashtable();

		public StepDictionary(Wizard wizard)
		{
			_wizard = wizard;
		}

		public WizardStep this[string key]
		{
			get { return _steps[key] as WizardStep; }
		}

		public ICollection Values
		{
			get { return _steps.Values; }
		}

		public void Add(string key, WizardStep step)
		{
			if (this[key] == step)
				return;
			_steps[key] = step;
			if (step.Wizard != _wizard)
				step.Wizard = _wizard;
		}

		public void Remove(WizardStep step)
		{
			string key = KeyOf(step);
			if (key != null)
				_steps.Remove(key);
		}

		public bool Contains(string key)
		{
			return _steps.ContainsKey(key);
		}

		public bool Contains(WizardStep step)
		{
			return _steps.ContainsValue(step);
		}

		public string KeyOf(WizardStep step)
		{
			foreach (DictionaryEntry entry in _steps)
			{
				if (entry.Value == step)
					return (string)entry.Key;
			}
			return null;
		}

		public void Dispose()
		{
			foreach (WizardStep step in new ArrayList(_steps.Values))
				step.Dispose();
			_steps.Clear();
		}
	}

	/// <summary>
	/// What the wizard's steps have gathered: a group per step, in the order the steps were shown.
	/// </summary>
	public class WizardData : IDisposable
	{
		private GroupCollection _groups = new GroupCollection();

		public GroupCollection Groups
		{
			get { return _groups; }
		}

		public void Dispose()
		{
			foreach (Group group in _groups)
				group.Dispose();
			_groups.Clear();
		}
	}

	public class GroupCollection : IEnumerable
	{
		private ArrayList _keys = new ArrayList();
		private ArrayList _groups = new ArrayList();

		public void Add(string key, Group group)
		{
			_keys.Add(key);
			_groups.Add(group);
		}

		public bool Contains(Group group)
		{
			return _groups.Contains(group);
		}

		public void Clear()
		{
			_keys.Clear();
			_groups.Clear();
		}

		public IEnumerator GetEnumerator()
		{
			return _groups.GetEnumerator();
		}
	}

	/// <summary>
	/// The work a step asks for, as stages of tasks.
	/// </summary>
	public class Group : IDisposable
	{
		private string _name;
		private ArrayList _stages = new ArrayList();

		public Group(string name)
		{
			_name = name;
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public ArrayList Stages
		{
			get { return _stages; }
		}

		public void Dispose()
		{
			_stages.Clear();
		}
	}

	public class Stage
	{
		private string _name;
		private ArrayList _tasks = new ArrayList();

		public Stage(string name)
		{
			_name = name;
		}

		public string Name
		{
			get { return _name; }
		}

		public ArrayList Tasks
		{
			get { return _tasks; }
		}
	}

	/// <summary>
	/// One piece of work: it describes itself for the summary and runs on the WorkStep.
	/// </summary>
	public abstract class Task
	{
		private bool _showInSummary = true;

		public bool ShowInSummary
		{
			get { return _showInSummary; }
			set { _showInSummary = value; }
		}

		public abstract string GetTaskDescription(bool running);

		public abstract void Run();
	}

	/// <summary>
	/// A step that runs every task of the wizard's groups, in order, on a worker thread once it
	/// is shown. Next stays disabled until the work is done; Pause holds it between tasks.
	/// </summary>
	public class WorkStep : WizardStep
	{
		private ManualResetEvent _running = new ManualResetEvent(true);
		private Thread _worker = null;

		public event EventHandler WorkCompleted;

		protected internal override void OnShowStep(EventArgs e)
		{
			base.OnShowStep(e);
			Wizard.NextEnabled = false;
			_worker = new Thread(new ThreadStart(DoWork));
			_worker.IsBackground = true;
			_worker.Start();
		}

		private void DoWork()
		{
			foreach (Group group in ToList(Wizard.WizardData.Groups))
			{
				foreach (Stage stage in group.Stages)
				{
					foreach (Task task in stage.Tasks)
					{
						_running.WaitOne();
						task.Run();
					}
				}
			}
			if (IsHandleCreated)
				BeginInvoke(new MethodInvoker(OnWorkCompleted));
			else
				OnWorkCompleted();
		}

		private static ArrayList ToList(IEnumerable items)
		{
			ArrayList list = new ArrayList();
			foreach (object item in items)
				list.Add(item);
			return list;
		}

		protected virtual void OnWorkCompleted()
		{
			if (Wizard != null && !Wizard.IsDisposed)
				Wizard.NextEnabled = true;
			if (WorkCompleted != null)
				WorkCompleted(this, EventArgs.Empty);
		}

		/// <summary>
		/// Holds the work before its next task.
		/// </summary>
		public void Pause()
		{
			_running.Reset();
		}

		public void Resume()
		{
			_running.Set();
		}
	}

	/// <summary>
	/// A bevelled line, horizontal or vertical.
	/// </summary>
	public class Line : Header
	{
		private Orientation _orientation = Orientation.Horizontal;

		public Orientation Orientation
		{
			get { return _orientation; }
			set { _orientation = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			if (Orientation == Orientation.Horizontal)
			{
				base.OnPaint(pe);
				return;
			}
			using (Brush highlight = new SolidBrush(Highlight))
			using (Brush shadow = new SolidBrush(Shadow))
			{
				if (Beveled)
				{
					pe.Graphics.FillRectangle(shadow, this.Width / 2 - 1, 0, 1, this.Height);
					pe.Graphics.FillRectangle(highlight, this.Width / 2, 0, 1, this.Height);
				}
				else
				{
					pe.Graphics.FillRectangle(highlight, this.Width / 2 - 1, 0, 2, this.Height);
				}
			}
		}
	}
}
