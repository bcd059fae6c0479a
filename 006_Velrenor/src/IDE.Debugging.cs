/*
 * Runs the active document's program, either as a plain process under mono or under the debugger
 * on a background thread, and mirrors the debugger's state in the IDE's toolbar, editor, locals
 * tree and data tips. The UI thread and the debugger thread share two queues: debuggerInterrupts,
 * drained on every loop pass, and pendingCommands, drained only while the debuggee is paused. UI
 * actions such as continuing or resolving a data tip enqueue delegates, and the debugger thread
 * sends its results back through BeginInvoke. Each stop reason goes to a handler that marks the
 * line, loads the locals and sets the toolbar. Tree nodes and data-tip rows point to their
 * RuntimeVariable through Tag fields in both directions, and variable events add child nodes or
 * rows as fields and elements arrive.
 */
namespace Velrenor
{
    using KPL.Debugger;
    using Velrenor.Controls;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Media;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Forms;
    using TD.SandBar;
    using TD.SandDock;
    using TD.SandDock.Rendering;
    using Elrora.Licensing;
    // The debugger, not System.Diagnostics.Debugger.
    using Debugger = KPL.Debugger.Debugger;

    internal partial class IDE : Form
    {
        /// <summary>
        /// Appends Message to txtMessages and turns matches of outputFormatting into font changes
        /// instead of text. It locks on the form so that pieces written from different threads do
        /// not interleave. Font and colour start from the control's own values on each call, so a
        /// bold tag left open in one message does not carry into the next.
        /// </summary>
        public void OutputWrite(string Message)
        {
            lock (this)
            {
                // Puts the caret at the end of the text, so the first piece is appended rather
                // than replacing anything.
                txtMessages.Select(txtMessages.Text.Length + 1, 0);
                Font font = txtMessages.Font;
                Color forecolor = txtMessages.ForeColor;
                // The split pieces and the tag matches alternate through the message. offset tracks
                // the character offset in Message so that the tag starting exactly there is
                // applied before the next piece is written. For example, "a<b>c</b>" gives pieces
                // "a" and "c": "a" is written at offset 0, offset becomes 1, the <b> match at index 1
                // turns bold on, and "c" follows.
                string[] pieces = this.RegexSplit(Message, this.outputFormatting);
                MatchCollection tagMatches = this.outputFormatting.Matches(Message);
                int offset = 0;

                for (int i = 0; i < pieces.Length; i++)
                {
                    // Scans all matches for one that starts at the current offset. At most one tag
                    // is applied before each piece, because the loop breaks after the first hit.
                    // Two adjacent tags therefore both take effect only if a piece, possibly
                    // empty, lies between them in pieces.
                    for (int j = 0; j < tagMatches.Count; j++)
                    {
                        Match match = tagMatches[j];

                        if (match.Index == offset)
                        {
                            // Group 3 of outputFormatting is taken as the tag letter, and a
                            // leading "</" marks a closing tag. Letters other than b, i and u
                            // still advance offset but leave the font unchanged.
                            switch (match.Groups[3].Value.ToLower())
                            {
                                case "b":
                                    font = this.ChangeFontStyle(font, FontStyle.Bold, !match.Value.StartsWith("</"));
                                    break;
                                case "i":
                                    font = this.ChangeFontStyle(font, FontStyle.Italic, !match.Value.StartsWith("</"));
                                    break;
                                case "u":
                                    font = this.ChangeFontStyle(font, FontStyle.Underline, !match.Value.StartsWith("</"));
                                    break;
                            }

                            // The tag's own characters are never written, so offset has to skip
                            // them to stay aligned with Message.
                            offset += match.Length;

                            break;
                        }
                    }

                    // Style and colour are set on the empty selection before every piece, so the
                    // inserted text takes the current style instead of the style of the text
                    // before the caret.
                    txtMessages.SelectionFont = font;
                    txtMessages.SelectionColor = forecolor;

                    // An empty piece writes nothing and adds zero to offset, but its pass through
                    // the loop still lets a tag at that offset be applied.
                    if (pieces[i].Length > 0)
                    {
                        txtMessages.SelectedText = pieces[i];
                    }

                    // Moves the caret back to the end after the insertion, ready for the next
                    // piece.
                    txtMessages.SelectionStart = txtMessages.Text.Length + 1;

                    offset += pieces[i].Length;
                }
            }
        }

        /// <summary>
        /// Formatting tags inside Message work as in OutputWrite; the CR LF pair is added after
        /// them.
        /// </summary>
        public void OutputWriteLine(string Message)
        {
            this.OutputWrite(Message + "\r\n");
        }

        /// <summary>
        /// Returns a new Font with one style flag set or cleared, keeping the family, size and
        /// other flags. For example, a Bold|Italic font with Style=Bold and Enabled=false gives
        /// Italic. The font passed in is neither changed nor disposed.
        /// </summary>
        private Font ChangeFontStyle(Font font, FontStyle Style, bool Enabled)
        {
            FontStyle style = font.Style;
            if (!Enabled)
            {
                style &= ~Style;
            }
            else
            {
                style |= Style;
            }
            return new Font(font.FontFamily, font.SizeInPoints, style);
        }

        /// <summary>
        /// Starts a run of the active document, or resumes the paused program when a debug session
        /// already exists. Without an active document it does nothing. A new run is compiled, saved
        /// and then either launched directly or handed to DebuggerThread.
        /// </summary>
        private void RunProgram(bool attachDebugger)
        {
            if (this.ActiveDocument != null)
            {
                if (this.debugThread == null)
                {
                    // With an expired trial, nothing is compiled; the message, a beep and the
                    // output window are all the user gets.
                    if (Licensing.IsTrialExpired)
                    {
                        OutputMessageService.Instance.Send("<b>Cannot run programs when trial license is expired</b>");
                        SystemSounds.Beep.Play();
                        this.ViewToolwindow(this.dctOutput);
                    }
                    else
                    {
                        this.ClearMessages();
                        CompiledFiles files = this.ActiveDocument.CompileProgram();
                        // A null result or an empty PrimaryExecutable counts as a failed compile,
                        // and the errors window is shown instead of running anything.
                        if ((files == null) || (files.PrimaryExecutable == ""))
                        {
                            SystemSounds.Beep.Play();
                            OutputMessageService.Instance.Send("The program contains errors");
                            this.ViewToolwindow(this.dctErrors);
                        }
                        else
                        {
                            files.MakeRelativePaths();
                            // Kept in a field because DebuggerThread reads the path later on its
                            // own thread.
                            this.debuggeePath = files.PrimaryExecutable;
                            // The document is saved only after a successful compile.
                            this.ActiveDocument.Save();
                            if (!attachDebugger)
                            {
                                OutputMessageService.Instance.Send("Launching the program without the debugger");
                                // The program runs on Mono's runtime; MONO_IOMAP lets it name
                                // files with backslashes and in any case.
                                ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + this.debuggeePath + "\"");
                                // UseShellExecute must be false for EnvironmentVariables to reach
                                // the child process. The working directory is the executable's
                                // folder, so relative file names resolve there.
                                info.UseShellExecute = false;
                                info.WorkingDirectory = Path.GetDirectoryName(this.debuggeePath);
                                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                                // The started process is not kept, so the IDE neither waits for it
                                // nor learns when it ends.
                                Process.Start(info);
                            }
                            else
                            {
                                this.ActiveDocument.InDebugMode = true;
                                // Remembers which file was started, so ShowDebuggerPaused can open
                                // it again when the program stops.
                                this.debugProgram = this.ActiveDocument.Filename;
                                if (attachDebugger)
                                {
                                    // The toolbar enters the running state: run is off, while
                                    // pause, the three step buttons and stop are on.
                                    Toolbar_RunProgram.Enabled = false;
                                    Toolbar_PauseProgram.Enabled = true;
                                    Toolbar_StepInto.Enabled = true;
                                    Toolbar_StepOut.Enabled = true;
                                    Toolbar_StepOver.Enabled = true;
                                    Toolbar_StopProgram.Enabled = true;
                                    this.UpdateCodeMenu();

                                    OutputMessageService.Instance.Send("Launching your program with the debugger");
                                }

                                // Repaints the form with the new toolbar state before the debugger
                                // thread starts.
                                base.Refresh();

                                ThreadStart start = new ThreadStart(this.DebuggerThread);
                                this.debugThread = new Thread(start);
                                // A background thread does not keep the IDE process alive on exit.
                                // A non-null debugThread marks a session in progress, and
                                // DebuggerThread sets it back to null when it ends.
                                this.debugThread.IsBackground = true;
                                this.debugThread.Start();
                            }
                        }
                    }
                }
                else
                {
                    // A session is already running, so this resumes the program and brings it to
                    // the front instead of compiling again.
                    this.ContinueDebugger(true);
                }
            }
        }


        /// <summary>
        /// Sets the toolbar to the running state on the UI thread, then queues the Continue call
        /// for the debugger thread, which alone drives the debugger. The queued command runs only
        /// while the loop is in the Paused state, because only that case drains pendingCommands.
        /// </summary>
        private void ContinueDebugger(bool activateDebugApplication)
        {
            this.Toolbar_RunProgram.Enabled = false;
            this.Toolbar_StopProgram.Enabled = true;
            this.Toolbar_PauseProgram.Enabled = true;
            this.Toolbar_StepInto.Enabled = false;
            this.Toolbar_StepOut.Enabled = false;
            this.Toolbar_StepOver.Enabled = false;

            this.UpdateCodeMenu();

            this.ActiveDocument.ClearActiveBreakIndicator();
            this.ActiveDocument.InDebugMode = true;

            // Lets pending UI messages, such as the toolbar repaint, be handled before taking the
            // lock.
            Application.DoEvents();

            lock (this.pendingCommands)
            {
                if (activateDebugApplication)
                {
                    this.pendingCommands.Enqueue((MethodInvoker) delegate
                    {
                        // Running is set before Continue, so on its next pass the loop checks the
                        // stop reason again through HandleRunningDebugState.
                        this.debugState = DebugThreadState.Running;
                        this.ActivateDebugApplication();
                        this.debugger.Continue();
                    });
                }
                else
                {
                    // Drops any pending activation, so a resume that does not ask for activation
                    // leaves the debuggee's window where it is.
                    this.activateApplicationTimeout = -1;
                    this.pendingCommands.Enqueue(delegate
                    {
                        this.debugState = DebugThreadState.Running;
                        this.debugger.Continue();
                    });
                }
            }
        }

        /// <summary>
        /// Sets an activation deadline 750 ms ahead on the TickCount clock, which
        /// HandleRunningDebugState checks on each pass. For example, a TickCount of 10000 gives
        /// 10750; -1 means no activation is pending.
        /// </summary>
        private void ActivateDebugApplication()
        {
            this.activateApplicationTimeout = Environment.TickCount + 750;
        }

        /// <summary>
        /// Owns the debugger for a whole session: it creates it, starts the executable, binds the
        /// breakpoints and loops until the program ends. Any exception ends the session without a
        /// message, and the finally block always resets the UI and disposes the debugger.
        /// </summary>
        private void DebuggerThread()
        {
            this.debugger = new Debugger();
            // Text the debugger logs goes to the output service.
            this.debugger.LogMessage += new Debugger.LogMessageHandler(this.debugger_LogMessage);
            try
            {
                try
                {
                    this.debugState = DebugThreadState.Running;
                    // Uses the same working directory as a run without the debugger.
                    this.debugger.StartExecutable(this.debuggeePath, Path.GetDirectoryName(this.debuggeePath));
                    this.debugger.WaitForStartup();
                    // Breakpoints are bound after startup and before the first Continue, which is
                    // queued below.
                    this.BindBreakpoints();

                    // Commands the UI queued before the session was ready, such as data-tip
                    // requests, are discarded.
                    lock (this.pendingCommands)
                        this.pendingCommands.Clear();

                    // The first Continue is not called here. It is queued as an interrupt from the
                    // UI thread after a repaint, and interrupts run on every pass whatever the
                    // state, unlike pendingCommands.
                    this.BeginInvoke((MethodInvoker) delegate
                    {
                        this.Refresh();
                        Application.DoEvents();

                        lock (this.debuggerInterrupts)
                            this.debuggerInterrupts.Enqueue(delegate
                            {
                                this.debugger.ActivateApplication();
                                this.debugger.Continue();
                            });
                    });

                    // The loop ends when the debuggee stops running or the state becomes Stopped.
                    // Aborted, which is set on process exit, matches no case below, so only
                    // interrupts run until IsRunning turns false.
                    while (this.debugger.IsRunning && (this.debugState != DebugThreadState.Stopped))
                    {
                        bool idle = true;

                        // The delegate runs while the lock is held, so a UI thread enqueueing an
                        // interrupt blocks until the delegate finishes.
                        Monitor.Enter(this.debuggerInterrupts);
                        try
                        {
                            if (this.debuggerInterrupts.Count > 0)
                            {
                                idle = false;
                                this.debuggerInterrupts.Dequeue().Invoke();
                            }
                        }
                        finally
                        {
                            Monitor.Exit(this.debuggerInterrupts);
                        }

                        switch (this.debugState)
                        {
                            case DebugThreadState.Running:
                                this.HandleRunningDebugState();
                                break;

                            case DebugThreadState.Paused:
                                // The state says Paused but the debugger reports no stop, so the
                                // program has resumed. The loop goes back to Running without
                                // running a command.
                                if (this.debugger.StopReason == StopReason.NotStopped)
                                {
                                    this.debugState = DebugThreadState.Running;
                                    break;
                                }

                                Monitor.Enter(this.pendingCommands);
                                try
                                {
                                    // Only one command runs per pass, and the rest wait for later
                                    // passes.
                                    if (this.pendingCommands.Count > 0)
                                    {
                                        idle = false;
                                        this.pendingCommands.Dequeue().Invoke();
                                    }
                                }
                                finally
                                {
                                    Monitor.Exit(this.pendingCommands);
                                }
                                break;
                        }

                        // The loop sleeps for 1 ms only when no interrupt or command was run in
                        // this pass, so queued work is drained without delay while an idle loop
                        // does not spin at full CPU. This thread owns no window, so it pumps no
                        // messages: under Mono all threads share one X connection, and events
                        // taken from it here can leave the UI thread waiting for ever.
                        if (idle)
                        {
                            Thread.Sleep(1);
                        }
                    }
                }
                catch (Exception)
                {
                }

            }
            finally
            {
                // Runs however the loop ended: the toolbar is reset to idle, InDebugMode is
                // cleared on the UI thread, and the debugger is disposed.
                this.ShowStopped();

                this.BeginInvoke((MethodInvoker) delegate
                {
                    try
                    {
                        this.ActiveDocument.InDebugMode = false;
                    }
                    catch
                    {
                    }
                });

                // Clearing the field makes the next RunProgram start a new session rather than
                // continue this one.
                this.debugThread = null;

                if (this.debugger != null)
                {
                    this.debugger.Dispose();

                    if (Licensing.MustDeleteExecutables)
                    {
                        // When licensing requires it, the compiled executable is deleted after the
                        // debugger is disposed.
                        this.debugger.DeleteExecutable();
                    }
                }

                OutputMessageService.Instance.Send("Your program has stopped running");
            }
        }

        /// <summary>
        /// A data tip asks for a field value. The lookup is queued only while the debuggee is
        /// stopped, since pendingCommands run only in the Paused state; otherwise the row is left
        /// as it is.
        /// </summary>
        private void document_ResolveField(object sender, ResolveLocalEventArgs e)
        {
            if (this.debugger.StopReason != StopReason.NotStopped)
            {
                lock (this.pendingCommands)
                {
                    this.pendingCommands.Enqueue(delegate
                    {
                        this.ResolveFieldForDataTip(e);
                    });
                }
            }
        }

        /// <summary>
        /// Same as document_ResolveField, but for a local variable name.
        /// </summary>
        private void document_ResolveLocal(object sender, ResolveLocalEventArgs e)
        {
            if (this.debugger.StopReason != StopReason.NotStopped)
            {
                lock (this.pendingCommands)
                {
                    this.pendingCommands.Enqueue(delegate
                    {
                        this.ResolveLocalForDataTip(e);
                    });
                }
            }
        }

        /// <summary>
        /// Returns the local named "this" or "me", compared without case, or null when no such
        /// local exists.
        /// </summary>
        private RuntimeVariable GetThisReference()
        {
            RuntimeVariableList localVariables = this.debugger.GetLocalVariables();

            for (int i = 0; i < localVariables.Count; i++)
            {
                if (string.Compare(localVariables[i].Name, "this", true) == 0 || string.Compare(localVariables[i].Name, "me", true) == 0)
                    return localVariables[i];
            }

            return null;
        }

        /// <summary>
        /// Runs on the debugger thread. It looks up e.Name as a field of the this reference, and
        /// any text it writes to the row goes through the data-tip form's BeginInvoke. When the
        /// field is found, the row and the field point at each other through Tag, and the value
        /// arrives through fieldVariable_UpdateValue.
        /// </summary>
        private void ResolveFieldForDataTip(ResolveLocalEventArgs e)
        {
            RuntimeVariable thisReference = this.GetThisReference();

            if (thisReference == null)
            {
                e.Row.ParentDataTipForm.BeginInvoke((MethodInvoker)delegate
                {
                    e.Row.SetValue(1, "{Could not resolve}");
                    e.Row.ShowExpand = false;
                });
            }
            else
            {
                thisReference.ElementAdded += new RuntimeVariable.ChildElementAddedEventHandler(this.thisReference_ElementAdded);

                RuntimeVariable field = thisReference.GetField(e.Name);

                if (field == null)
                {
                    e.Row.ParentDataTipForm.BeginInvoke((MethodInvoker)delegate
                    {
                        e.Row.SetValue(1, "{Not in scope}");
                        e.Row.ShowExpand = false;
                    });
                    return;
                }

                e.Row.Tag = field;
                field.Tag = e.Row;
                field.UpdateValue += new EventHandler(this.fieldVariable_UpdateValue);

                field.Update();
            }
        }

        /// <summary>
        /// Writes the display value to column 1 of the row, which holds the value while column 0
        /// holds the name. It then calls SetValueForDataTipRow, which also decides whether the row
        /// can expand.
        /// </summary>
        private void fieldVariable_UpdateValue(object sender, EventArgs e)
        {
            RuntimeVariable variable = (RuntimeVariable)sender;
            DataTipRow row = (DataTipRow)variable.Tag;

            row.SetValue(1, this.GetVariableDisplayValue(variable));
            this.SetValueForDataTipRow(variable, row);
        }

        private void thisReference_ElementAdded(object sender, ChildVariableAddedEventArgs args)
        {
        }

        /// <summary>
        /// Finds the first local whose name matches e.Name exactly, with case, among the current
        /// frame's locals. With no match, the row shows "{Not in scope}" and loses its expand
        /// glyph.
        /// </summary>
        private void ResolveLocalForDataTip(ResolveLocalEventArgs e)
        {
            RuntimeVariableList localVariables = this.debugger.GetLocalVariables();

            for (int i = 0; i < localVariables.Count; i++)
            {
                if (localVariables[i].Name == e.Name)
                {
                    RuntimeVariable local = localVariables[i];
                    DataTipRow row = e.Row;

                    this.SetValueForDataTipRow(local, row);
                    return;
                }
            }

            e.Row.ParentDataTipForm.BeginInvoke((MethodInvoker) delegate
            {
                e.Row.SetValue(1, "{Not in scope}");
                e.Row.ShowExpand = false;
            });
        }

        /// <summary>
        /// Links the row and the variable. For arrays and objects, it also wires the handlers that
        /// fill in children and refresh the value.
        /// </summary>
        private void SetValueForDataTipRow(RuntimeVariable local, DataTipRow row)
        {
            row.Tag = local;

            row.SetValue(1, this.GetVariableDisplayValue(local));
            // Only objects and arrays expand into their fields or elements, whatever the row was
            // made with.
            row.ShowExpand = local.IsArrayType || local.IsComplexType;

            if (local.IsArrayType || local.IsComplexType)
            {
                local.Tag = row;
                // Each handler is removed before it is added. Removing a handler that is not
                // attached does nothing, so a row resolved again ends up with exactly one
                // subscription rather than two.
                row.Expand -= new EventHandler(this.Row_Expand);
                row.Expand += new EventHandler(this.Row_Expand);

                local.ElementAdded -= new RuntimeVariable.ChildElementAddedEventHandler(this.HoverLocal_ElementAdded);
                local.UpdateValue -= new EventHandler(this.HoverLocal_UpdateValue);

                local.ElementAdded += new RuntimeVariable.ChildElementAddedEventHandler(this.HoverLocal_ElementAdded);
                local.UpdateValue += new EventHandler(this.HoverLocal_UpdateValue);
            }
        }


        /// <summary>
        /// Loads the children of the row's variable. Each child arrives through
        /// HoverLocal_ElementAdded, and the end of the load is reported through
        /// local_GetFieldsComplete.
        /// </summary>
        private void Row_Expand(object sender, EventArgs e)
        {
            DataTipRow row = (DataTipRow)sender;
            RuntimeVariable local = (RuntimeVariable)row.Tag;

            local.GetFieldsComplete += new EventHandler(this.local_GetFieldsComplete);

            if (local.IsArrayType)
            {
                this.PopulateArrayElements(local);
            }
            else if (local.IsComplexType)
            {
                this.PopulateObjectFields(local);
            }
        }

        /// <summary>
        /// With no children loaded, the row loses its expand glyph. Otherwise the parent data-tip
        /// form is made visible if it is hidden.
        /// </summary>
        private void local_GetFieldsComplete(object sender, EventArgs e)
        {
            RuntimeVariable local = (RuntimeVariable)sender;
            DataTipRow row = (DataTipRow)local.Tag;

            if (local.Elements.Count == 0)
            {
                row.ShowExpand = false;
            }
            else if ((row.ParentDataTipForm != null) && !row.ParentDataTipForm.Visible)
            {
                row.ParentDataTipForm.Visible = true;
            }
        }

        /// <summary>
        /// Refreshes column 1 of the linked row when the variable's value changes.
        /// </summary>
        private void HoverLocal_UpdateValue(object sender, EventArgs e)
        {
            RuntimeVariable variable = (RuntimeVariable)sender;
            DataTipRow row = (DataTipRow)variable.Tag;

            row.Tag = variable;
            row.SetValue(1, this.GetVariableDisplayValue(variable));
        }

        /// <summary>
        /// Adds a row for each child variable to a child data-tip form. The form is created when
        /// the first child arrives and takes the parent form's font and image list.
        /// </summary>
        private void HoverLocal_ElementAdded(object sender, ChildVariableAddedEventArgs e)
        {
            DataTipRow row = (DataTipRow)e.Parent.Tag;
            DataTipForm childForm = row.ChildForm;

            if (childForm == null)
            {
                childForm = new DataTipForm();
                childForm.Font = row.ParentDataTipForm.Font;
                childForm.ImageList = row.ParentDataTipForm.ImageList;
                childForm.Closing += new EventHandler(this.childForm_Closing);

                row.ChildForm = childForm;
            }

            // BeginInvoke throws when the form has no window handle, for example after it has
            // closed; the child row is then dropped.
            try
            {
                row.ParentDataTipForm.BeginInvoke((MethodInvoker) delegate
                {
                    childForm.Rows.Add(this.CreateDataTipRow(e.Child));
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Detaches the hover handlers from the variable behind each row, clears its children, and
        /// then clears the children of the variable behind the parent row, so none are kept once
        /// the form closes.
        /// </summary>
        private void childForm_Closing(object sender, EventArgs e)
        {
            DataTipForm form = (DataTipForm)sender;

            for (int i = 0; i < form.Rows.Count; i++)
            {
                RuntimeVariable var = (RuntimeVariable)form.Rows[i].Tag;
                var.ElementAdded -= new RuntimeVariable.ChildElementAddedEventHandler(this.HoverLocal_ElementAdded);
                var.UpdateValue -= new EventHandler(this.HoverLocal_UpdateValue);

                var.ClearChildVariables();
            }

            RuntimeVariable parentVariable = (RuntimeVariable)form.ParentDataTipRow.Tag;
            parentVariable.ClearChildVariables();
        }

        /// <summary>
        /// Builds a nested data-tip row. Non-primitive arrays and objects get image 1 and an expand
        /// glyph, and all other variables get image 0. The row and variable are linked both ways
        /// and the same handlers are attached, so a nested row expands and refreshes like a
        /// top-level one.
        /// </summary>
        private DataTipRow CreateDataTipRow(RuntimeVariable local)
        {
            bool expand = !local.IsPrimitive && (local.IsArrayType || local.IsComplexType);

            DataTipRow row = new DataTipRow((expand) ? 1 : 0, expand, new string[] { local.Name, this.GetVariableDisplayValue(local) });
            row.Tag = local;
            local.Tag = row;
            row.Expand += new EventHandler(this.Row_Expand);

            local.ElementAdded += new RuntimeVariable.ChildElementAddedEventHandler(this.HoverLocal_ElementAdded);
            local.UpdateValue += new EventHandler(this.HoverLocal_UpdateValue);

            return row;
        }




        /// <summary>
        /// Strings are shown in quotes, primitives through ToString, and anything else as its type
        /// name in braces; for example, 5 shows as 5 and a value of type Point as {Point}. The
        /// string test comes first, so a string gets quotes whatever IsPrimitive says.
        /// </summary>
        private string GetVariableDisplayValue(RuntimeVariable runtimeVariable)
        {
            if (runtimeVariable.IsStringType)
                return "\"" + runtimeVariable.StringValue + "\"";

            if (runtimeVariable.IsPrimitive)
                return runtimeVariable.Value.ToString();

            return "{" + runtimeVariable.TypeName + "}";
        }

        private void debugger_LogMessage(string Text)
        {
            OutputMessageService.Instance.Send(Text);
        }

        private void BindBreakpoints()
        {
            List<int> textLineBreakpoints = this.ActiveDocument.Breakpoints;

            for (int i = 0; i < textLineBreakpoints.Count; i++)
            {
                int breakLine = textLineBreakpoints[i] + 1;

                Breakpoint breakpoint = this.debugger.CreateBreakpoint(breakLine);

                if (breakpoint == null)
                {
                    OutputMessageService.Instance.Send(string.Format("Could not set a breakpoint on line {0}"
                        ,textLineBreakpoints[i] + 1));

                    this.ActiveDocument.BeginInvoke((MethodInvoker) delegate
                    {
                        try
                        {
                            // Converts back to the zero-based index. Each delegate captures its
                            // own breakLine, because the variable is declared inside the loop
                            // body.
                            this.ActiveDocument.UnbindBreakpoint(breakLine - 1);
                        }
                        catch
                        {
                        }
                    });
                }
            }
        }

        private void ShowStopped()
        {
            // The state after a session ends: only run is enabled.
            this.ShowStopped(true, false, false, false);
        }

        private void ShowStopped(bool canRun, bool canPause, bool canStop, bool canStep)
        {
            // Skipped when the form is hidden or not created, since BeginInvoke needs a window
            // handle. Otherwise it clears the locals tree and the active-line marker, applies the
            // flags and brings the IDE forward.
            if (this.Visible && this.Created)
            {
                this.BeginInvoke((MethodInvoker) delegate
                {
                    this.View_Locals.Nodes.Clear();
                    this.Toolbar_RunProgram.Enabled = canRun;
                    this.Toolbar_PauseProgram.Enabled = canPause;
                    this.Toolbar_StepInto.Enabled = canStep;
                    this.Toolbar_StepOut.Enabled = canStep;
                    this.Toolbar_StepOver.Enabled = canStep;
                    this.Toolbar_StopProgram.Enabled = canStop;

                    this.UpdateCodeMenu();

                    if (this.ActiveDocument != null)
                        this.ActiveDocument.ClearActiveBreakIndicator();
                    this.Activate();
                });
            }
        }

        /// <summary>
        /// Reads StopReason once under the debugger lock. While the program runs, it handles a
        /// pending activation and keeps the run button disabled. When the program has stopped, it
        /// switches the UI to the paused state, brings the IDE to the front and passes the stop to
        /// the handler for its reason type.
        /// </summary>
        private void HandleRunningDebugState()
        {
            lock (this.debugger)
            {
                StopReason stopReason = this.debugger.StopReason;

                if (stopReason == StopReason.NotStopped)
                {
                    // Fires only when a deadline is set and TickCount has not yet passed it, then
                    // resets it to -1, so ActivateApplication is called at most once per deadline.
                    // With a deadline of 10750, a pass at 10003 activates the program; a pass
                    // first reached at 10800 does not, and the deadline stays set.
                    if ((this.activateApplicationTimeout != -1) && (Environment.TickCount < this.activateApplicationTimeout))
                    {
                        this.activateApplicationTimeout = -1;
                        this.debugger.ActivateApplication();
                    }

                    // The button is changed only through BeginInvoke, and only while it shows as
                    // enabled, so the UI thread is not sent a call on every pass.
                    if (Toolbar_RunProgram.Enabled)
                    {
                        this.BeginInvoke((MethodInvoker) delegate
                        {
                            Toolbar_RunProgram.Enabled = false;
                            UpdateCodeMenu();
                        });
                    }
                }
                else
                {
                    this.activateApplicationTimeout = -1;
                    // ShowDebuggerPaused sets Paused, and the handlers below may replace that
                    // state, as the process-exit case does with Aborted.
                    this.ShowDebuggerPaused();

                    this.BeginInvoke((MethodInvoker) delegate
                    {
                        try
                        {
                            // Making the form TopMost for a moment lifts the IDE above the
                            // debuggee's window. The finally block turns it off again, so the IDE
                            // does not stay on top.
                            this.TopMost = true;
                            this.Activate();
                            Application.DoEvents();
                            this.Focus();
                        }
                        catch (Exception exc)
                        {
                            Logging.LogError(exc);
                        }
                        finally
                        {
                            this.TopMost = false;
                        }
                    });

                    if (stopReason is StepCompleteStopReason)
                    {
                        this.HandleStepComplete((StepCompleteStopReason) stopReason);
                    }
                    else if (stopReason is BreakpointHitStopReason)
                    {
                        this.HandleBreakpoint((BreakpointHitStopReason) stopReason);
                    }
                    else if (stopReason is ExceptionThrownStopReason)
                    {
                        this.HandleRuntimeException((ExceptionThrownStopReason) stopReason);
                    }
                    else if (stopReason is ProcessExitStopReason)
                    {
                        this.HandleProcessExit();
                        this.debugState = DebugThreadState.Aborted;
                    }
                    else if (stopReason is ProcessPausedStopReason)
                    {
                        this.HandleProcessPaused((ProcessPausedStopReason) stopReason);
                    }
                }
            }
        }

        /// <summary>
        /// Pauses with only stop enabled. When the location has a real line, the line is marked as
        /// a runtime error, the message with line and file is sent to the output, and the locals
        /// are loaded. Otherwise only the message is shown, and the state becomes Stopped, which
        /// ends the debugger loop. The message box runs modally on the UI thread while the debugger
        /// thread keeps looping.
        /// </summary>
        private void HandleRuntimeException(ExceptionThrownStopReason exceptionReason)
        {
            this.debugState = DebugThreadState.Paused;

            this.ShowStopped(false, false, true, false);

            if ((exceptionReason.Location != null) && (exceptionReason.Location.LineNumber != 0))
            {
                this.SynchronizeActiveLine(exceptionReason.Location, true);

                string message = string.Format("Runtime error on line {0} in file {1}:\r\n\t{2}", exceptionReason.Location.LineNumber,
                    exceptionReason.Location.Filename, exceptionReason.Message);

                OutputMessageService.Instance.Send(message);

                this.locals = this.debugger.GetLocalVariables();

                this.BeginInvoke((MethodInvoker) delegate
                {
                    this.Activate();
                    MessageBox.Show(message, "Velrenor Runtime Error");
                    this.debugState = DebugThreadState.Stopped;
                    this.debugState = DebugThreadState.Paused;

                    this.ShowLocals(this.locals);
                });
            }
            else
            {
                OutputMessageService.Instance.Send("Runtime Error: " + exceptionReason.Message);

                this.BeginInvoke((MethodInvoker) delegate
                {
                    this.Activate();
                    MessageBox.Show(exceptionReason.Message, "Velrenor Runtime Error");
                    this.debugState = DebugThreadState.Stopped;
                });
            }
        }

        /// <summary>
        /// A pause requested by the user enables everything except pause, so the user can step, run
        /// or stop.
        /// </summary>
        private void HandleProcessPaused(ProcessPausedStopReason reason)
        {
            this.ShowStopped(true, false, true, true);
            this.debugState = DebugThreadState.Paused;

            // The line the program is on is marked and its variables shown, as at a breakpoint;
            // a program that is on no line of its own (its window waiting to close) has none.
            if (reason.Location != null)
            {
                this.SynchronizeActiveLine(reason.Location);

                this.locals = this.debugger.GetLocalVariables();

                this.BeginInvoke((MethodInvoker) delegate
                {
                    this.ShowLocals(this.locals);
                });
            }
        }

        private void ShowDebuggerPaused()
        {
            // Opens the file that was started. This delegate is posted before any of the handlers
            // post their line marker, so OpenFile runs first in the UI queue.
            this.BeginInvoke((MethodInvoker) delegate
            {
                this.OpenFile(this.debugProgram);

                this.Toolbar_RunProgram.Enabled = true;
                this.Toolbar_PauseProgram.Enabled = false;
                this.Toolbar_StepInto.Enabled = true;
                this.Toolbar_StepOut.Enabled = true;
                this.Toolbar_StepOver.Enabled = true;
                this.Toolbar_StopProgram.Enabled = true;

                this.UpdateCodeMenu();
            });

            // Set on the debugger thread rather than in the delegate, so the loop stops calling
            // HandleRunningDebugState on its very next pass.
            this.debugState = DebugThreadState.Paused;
        }

        /// <summary>
        /// After the program exits, the toolbar returns to idle with only run enabled, and the
        /// editor leaves debug mode. The Visible and Created check runs inside the delegate, on the
        /// UI thread.
        /// </summary>
        private void HandleProcessExit()
        {
            this.BeginInvoke((MethodInvoker) delegate
            {
                if (this.Visible && this.Created)
                {
                    try
                    {
                        this.Toolbar_RunProgram.Enabled = true;
                        this.Toolbar_PauseProgram.Enabled = false;
                        this.Toolbar_StepInto.Enabled = false;
                        this.Toolbar_StepOut.Enabled = false;
                        this.Toolbar_StepOver.Enabled = false;
                        this.Toolbar_StopProgram.Enabled = false;

                        this.UpdateCodeMenu();

                        this.ActiveDocument.ClearActiveBreakIndicator();
                        this.ActiveDocument.InDebugMode = false;
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }

        private void SynchronizeActiveLine(DebugLocation location)
        {
            this.SynchronizeActiveLine(location, false);
        }

        /// <summary>
        /// Marks the stopped line and its column range in the active document on the UI thread;
        /// asRuntimeError is passed through to ShowActiveBreakpoint.
        /// </summary>
        private void SynchronizeActiveLine(DebugLocation location, bool asRuntimeError)
        {
            this.BeginInvoke((MethodInvoker) delegate
            {
                this.ActiveDocument.ShowActiveBreakpoint(location.LineNumber, location.StartColumn, location.EndColumn, asRuntimeError);
            });
        }

        /// <summary>
        /// Marks the breakpoint's location and loads the locals on the debugger thread, then shows
        /// them on the UI thread. The list goes through the locals field, which the delegate reads
        /// when it runs.
        /// </summary>
        private void HandleBreakpoint(BreakpointHitStopReason breakpointReason)
        {
            this.SynchronizeActiveLine(breakpointReason.Breakpoint.ActiveLocation);

            this.locals = this.debugger.GetLocalVariables();

            this.BeginInvoke((MethodInvoker) delegate
            {
                this.ShowLocals(this.locals);
            });
        }

        /// <summary>
        /// Works like HandleBreakpoint, except that the locals are held in a variable captured by
        /// the delegate rather than in the field.
        /// </summary>
        private void HandleStepComplete(StepCompleteStopReason stepReason)
        {
            this.SynchronizeActiveLine(stepReason.Location);

            List<RuntimeVariable> variables = this.debugger.GetLocalVariables();

            this.BeginInvoke((MethodInvoker) delegate
            {
                this.ShowLocals(variables);
            });
        }

        /// <summary>
        /// Rebuilds the locals tree from scratch at each stop. Every node attaches its handlers
        /// through CreateLocalVariableNode.
        /// </summary>
        private void ShowLocals(List<RuntimeVariable> locals)
        {
            this.View_Locals.Nodes.Clear();

            foreach (RuntimeVariable local in locals)
            {
                TreeListViewNode node = this.CreateLocalVariableNode(local);
                View_Locals.Nodes.Add(node);
            }

            this.View_Locals.AutoGrowColumns();
        }

        /// <summary>
        /// Finds the node through the variable's Path and ignores the change when no node is shown
        /// for it. Only values that are neither objects nor arrays are rewritten.
        /// </summary>
        private void local_UpdateValue(object sender, EventArgs e)
        {
            RuntimeVariable local = (RuntimeVariable)sender;

            TreeListViewNode node = View_Locals.FindNode(local.Path);

            if (node == null)
                return;

            if (!local.IsComplexType)
            {
                if (local.IsArrayType)
                {
                }
                else if (local.IsStringType)
                {
                    node.SubItems[0] = local.StringValue;
                }
                else
                {
                    node.SubItems[0] = local.Value.ToString();
                }
            }
        }

        /// <summary>
        /// Builds a tree node with the name, a value column (a quoted string, a primitive's
        /// ToString, or empty otherwise) and a type column. Expandable nodes get one dummy child
        /// and image 1, so the tree draws an expand glyph before any child is loaded;
        /// tvwLocals_BeforeExpand later replaces the dummy.
        /// </summary>
        private TreeListViewNode CreateLocalVariableNode(RuntimeVariable local)
        {
            local.UpdateValue += new EventHandler(this.local_UpdateValue);
            local.ElementAdded += new RuntimeVariable.ChildElementAddedEventHandler(this.local_ElementAdded);

            TreeListViewNode node = new TreeListViewNode(local.Name);
            node.Tag = local;

            if (local.IsStringType)
            {
                node.SubItems.Add(string.Format("\"{0}\"", local.StringValue));
            }
            else if (local.IsPrimitive)
            {
                node.SubItems.Add(local.Value.ToString());
            }
            else
            {
                node.SubItems.Add("");
            }

            node.SubItems.Add(local.TypeName);

            if (local.IsPrimitive == false)
            {
                if (local.IsArrayType || local.IsComplexType)
                {
                    node.Nodes.Add(this.CreateDummyNode());
                    node.ImageIndex = 1;
                }
                else
                {
                    node.ImageIndex = 0;
                }
            }
            else
            {
                node.ImageIndex = 0;
            }

            // The reverse link lets local_ElementAdded find the node to add children to.
            local.Tag = node;
            return node;
        }

        private void tvwLocals_AfterExpand(object sender, TreeViewEventArgs e)
        {
            // Posted with BeginInvoke, so the columns are resized after the expansion has been
            // processed.
            this.BeginInvoke((MethodInvoker) delegate
            {
                this.View_Locals.AutoGrowColumns();
            });
        }

        /// <summary>
        /// Does work only on the first expansion of a node whose sole child is the dummy node. It
        /// removes the dummy, cancels this expansion and asks for the real children; later
        /// expansions pass straight through because the dummy is gone.
        /// </summary>
        private void tvwLocals_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            TreeListViewNode node = (TreeListViewNode) e.Node;

            if (node.Nodes.Count != 1)
                return;

            if (node.Nodes[0].Text != dummyNodeText)
                return;

            node.Nodes.RemoveAt(0);
            // The expansion is cancelled because the node is empty at this point;
            // local_ElementAdded expands it once children arrive.
            e.Cancel = true;
            
            RuntimeVariable local = (RuntimeVariable)node.Tag;

            if (local.IsArrayType)
            {
                this.PopulateArrayElements(local);
            }
            else if (local.IsComplexType)
            {
                this.PopulateObjectFields(local);
            }
        }

        private TreeListViewNode CreateDummyNode()
        {
            return new TreeListViewNode(dummyNodeText);
        }

        /// <summary>
        /// Runs on the UI thread through BeginInvoke. It finds the parent node through the
        /// variable's Tag and adds a node for the child with its own handlers, so nested values can
        /// expand too. The parent is expanded and the columns are resized after each child is
        /// added.
        /// </summary>
        private void local_ElementAdded(object sender, ChildVariableAddedEventArgs args)
        {
            this.BeginInvoke((MethodInvoker)delegate
            {
                RuntimeVariable parentVariable = (RuntimeVariable)sender;
                TreeListViewNode parentNode = (TreeListViewNode)parentVariable.Tag;

                TreeListViewNode node = this.CreateLocalVariableNode(args.Child);
                parentNode.Nodes.Add(node);
                parentNode.Expand();
                View_Locals.AutoGrowColumns();
            });
        }
    }
}
