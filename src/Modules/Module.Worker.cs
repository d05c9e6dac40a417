using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace MixConfigurator.Modules
{
    /// <summary>The read/write worker and online mode.</summary>
    public abstract partial class Module
    {
        /// <summary>Pause between two rounds of online mode, in milliseconds.</summary>
        private const int OnlineInterval = 500;

        /// <summary>readWriteWorker: RunWorkerAsync() / (0) reads every page and shows them (updateControlsPageByPage);
        /// RunWorkerAsync(1) first takes the controls into the registers (readControls, on the calling UI thread, so that
        /// it is done before the caller goes on), then writes what is Changed and reads everything back.</summary>
        protected class ReadWriteWorker : BackgroundWorker
        {
            private readonly Module owner;

            public ReadWriteWorker(Module owner)
            {
                this.owner = owner;
                WorkerSupportsCancellation = true;
                DoWork += owner.ReadWriteWorker_DoWork;
                RunWorkerCompleted += owner.ReadWriteWorker_RunWorkerCompleted;
            }

            public new void RunWorkerAsync()
            {
                RunWorkerAsync(null);
            }

            public new void RunWorkerAsync(object argument)
            {
                owner.uiContext = SynchronizationContext.Current;
                if (IsWrite(argument))
                {
                    try
                    {
                        owner.readControls();
                    }
                    catch (Exception ex)
                    {
                        ErrorLogger.LogErrorFile(ex.ToString());
                    }
                }
                owner.showFailed = false;
                base.RunWorkerAsync(argument);
            }
        }

        private SynchronizationContext uiContext;
        private volatile bool onlineActive;
        private volatile bool onlineRestart;
        private bool onlineSwitchCreated;
        private volatile bool showFailed;

        private static bool IsWrite(object argument)
        {
            return argument is int && (int)argument == (int)LoopId.READ_WRITE_ALL;
        }

        /// <summary>Runs an action on the UI thread (the one that started the worker), waiting for it.</summary>
        private void OnUi(Action action)
        {
            SynchronizationContext ctx = uiContext;
            if (ctx == null || ctx == SynchronizationContext.Current)
                action();
            else
                ctx.Send(_ => action(), null);
        }

        /// <summary>Shows the registers of a page on the UI thread with events muted; a failing page update is logged.</summary>
        private void ShowPage(int page, bool online)
        {
            OnUi(() =>
            {
                silentUpdate = true;
                try
                {
                    if (online) updateControls(page);
                    else updateControlsPageByPage(page);
                }
                catch (Exception ex)
                {
                    ErrorLogger.LogErrorFile(ex.ToString());
                    Status = "Error showing page " + page + ": " + ex.Message;
                    showFailed = true;
                }
                finally
                {
                    silentUpdate = false;
                    pageShown = true;
                }
            });
        }

        /// <summary>Reads every page, then shows every page that was read.</summary>
        private bool ReadAll(BackgroundWorker worker)
        {
            var pages = Pages();
            int read = 0;
            bool ok = true;
            foreach (int page in pages)
            {
                if (worker.CancellationPending) return false;
                if (!ReadPage(page)) { ok = false; break; }
                read++;
            }
            for (int i = 0; i < read; i++)
                ShowPage(pages[i], false);
            return ok;
        }

        private void ReadWriteWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            bool ok = true;
            if (IsWrite(e.Argument))
                ok = WriteChanged();
            bool readOk = ReadAll(worker);
            if (ok && readOk && !showFailed)
                Status = IsWrite(e.Argument) ? "Write successful" : "Read successful";
            e.Result = ok && readOk;
        }

        private void ReadWriteWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ErrorLogger.LogErrorFile(e.Error.ToString());
                Status = e.Error.Message;
            }
            if (onlineSwitch != null && onlineSwitch.Checked && e.Error == null && true.Equals(e.Result))
                StartOnlineMode();
            OperationCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Starts polling: each round writes what is Changed, reads the current page and shows it (updateControls).</summary>
        protected void StartOnlineMode()
        {
            onlineActive = true;
            if (onlineWorker.IsBusy)
            {
                onlineRestart = onlineWorker.CancellationPending;
                return;
            }
            uiContext = SynchronizationContext.Current ?? uiContext;
            onlineWorker.RunWorkerAsync();
        }

        /// <summary>Stops polling (does not wait for the round in progress).</summary>
        protected void StopOnlineMode()
        {
            onlineActive = false;
            onlineRestart = false;
            if (onlineWorker.IsBusy)
                onlineWorker.CancelAsync();
        }

        private void OnlineWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            while (onlineActive && !worker.CancellationPending)
            {
                int page = currentPage;
                WriteChanged();
                if (ReadPage(page))
                {
                    Status = "Online";
                    ShowPage(page, true);
                }
                for (int t = 0; t < OnlineInterval && onlineActive && !worker.CancellationPending; t += 50)
                    Thread.Sleep(50);
            }
        }

        private void OnlineWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ErrorLogger.LogErrorFile(e.Error.ToString());
                Status = e.Error.Message;
            }
            if (onlineRestart && onlineActive)
            {
                onlineRestart = false;
                onlineWorker.RunWorkerAsync();
            }
        }

        /// <summary>The "Online mode" switch at the top of the page; checking it starts polling, unchecking stops it.</summary>
        private void CreateOnlineSwitch(Control parent)
        {
            if (onlineSwitchCreated) return;
            onlineSwitchCreated = true;
            onlineSwitch = new CheckBox { Name = "onlineSwitch", Text = "Online mode", AutoSize = true, Dock = DockStyle.Top };
            onlineSwitch.CheckedChanged += (s, e) =>
            {
                if (onlineSwitch.Checked) StartOnlineMode();
                else StopOnlineMode();
            };
            parent.Controls.Add(onlineSwitch);
        }
    }
}
