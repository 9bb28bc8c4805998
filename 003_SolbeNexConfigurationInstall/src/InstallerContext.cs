/*
 * Wraps a Windows Installer Session so installer classes can log, report progress, show dialogs
 * and read or change session state. It derives from MarshalByRefObject, so it can be called from
 * another AppDomain through a proxy. InstallerStateBag calls UpdateTypeContext before each
 * installer type runs. LogMessage then stamps every line with that phase and type name.
 * StartAction and ReportDetails are meant to be paired. StartAction announces the action and sets
 * up the progress bar, and each ReportDetails call then sends detail text and moves the bar
 * forward. Most other members pass straight through to the Session.
 */
namespace SolbeNex.Configuration.Install {
    using Microsoft.Deployment.WindowsInstaller;
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Until UpdateTypeContext is called, _Phase holds the enum default Install and
    /// _CustomActionType is null, and log lines show exactly that.
    /// </summary>
    internal class InstallerContext : MarshalByRefObject, IInstallerContext {
        private readonly Session _Session;
        private string _CustomActionType;
        private InstallPhase _Phase;

        #region IInstallerContext implementation

        public override Object InitializeLifetimeService() {
            return null; // This will not let the object die over remoting
        }

        public Record CreateRecord(Int32 fieldCount) {
            return new Record(fieldCount);
        }

        public Record CreateRecord(params Object[] fields) {
            return new Record(fields);
        }

        public InstallerContext(Session session) {
            if(session == null) throw new ArgumentNullException("session");
            _Session = session;
        }

        public Session Session {
            get { return _Session; }
        }

        public Database Database {
            get { return _Session.Database; }
        }

        public void StartAction(String action, String description, String actionDataFormat) {
            if(action == null) throw new ArgumentNullException("action");
            if(description == null) throw new ArgumentNullException("description");
            if(actionDataFormat == null) throw new ArgumentNullException("actionDataFormat");

            // The ActionStart record carries the action name, description and a template for later
            // ActionData messages, in fields 1 to 3.
            using(Record record = new Record(3)) {
                record.SetString(1, action);
                record.SetString(2, description);
                record.SetString(3, actionDataFormat);

                ProcessMessage(InstallMessage.ActionStart, record);
            }

            // Trigger the progress bar:
            using(Record record = new Record(3)) {
                // A Progress record with field 1 set to 1 gives action info; with fields 2 and 3
                // at 0, ActionData messages do not move the bar by themselves, which is why
                // ReportDetails sends its own increment.
                record.SetInteger(1,1);
                record.SetInteger(2,0);
                record.SetInteger(3,0);
			    
                ProcessMessage(InstallMessage.Progress, record);
            }
        }

        public void LogMessage(String message, params Object[] args) {
            // Only do formatting if args aren't null or empty:
            if(args != null && args.Length > 0) { message = String.Format(message, args); }

            using(Record record = new Record(4)) {
                // Field 0 is a template that the installer fills from fields 1 to 4: phase,
                // installer type name, time stamp and message.
                record.SetString(0, "CustomAction ([1], [2]) [3]: [4]");
                record.SetString(1, _Phase.ToString());
                record.SetString(2, _CustomActionType);
                record.SetString(3, DateTime.Now.ToString("[HH:mm:ss:fff]"));
                record.SetString(4, message);
                ProcessMessage(InstallMessage.Info, record);
            }
        }

        public void ReportDetails(Int32 progressBarTicks, params String[] values) {
            if(values == null) throw new ArgumentNullException("values");

            // Each value goes to field i + 1, so the values fill the slots of the actionDataFormat
            // template given to StartAction in order.
            using(Record record = new Record(values.Length)) {
                for(Int32 i = 0; i < values.Length; i++) {
                    record.SetString(i + 1, values[i]);
                }
                ProcessMessage(InstallMessage.ActionData, record);
            }

            // Advance the Progress bar:
            using(Record record = new Record(3)) {
                // Progress type 2 moves the bar forward by progressBarTicks; field 3 is not used
                // for this type.
                record.SetInteger(1, 2);
                record.SetInteger(2, progressBarTicks);
                record.SetInteger(3, 0);
                ProcessMessage(InstallMessage.Progress, record);
            }
        }

        public MessageResult ShowDialog(String messageTemplate, InstallMessage messageType, MessageBoxButtons buttons, MessageBoxIcon icon, params String[] args) {
            using(Record record = new Record(args.Length + 1)) {
                record.SetString(0, messageTemplate);

                for(Int32 i = 0; i < args.Length; i++) {
                    record.SetString(1 + i, args[i]);
                }
                try {
                    // The button and icon values are OR-ed into the low bits of the message type,
                    // for example InstallMessage.User with MessageBoxButtons.OKCancel and
                    // MessageBoxIcon.Question. If Windows Installer rejects the combination, the
                    // InstallerException is replaced by an InvalidOperationException without the
                    // original as inner exception.
                    return _Session.Message((InstallMessage)((Int32)messageType | (Int32)buttons | (Int32)icon), record);
                } catch(InstallerException) {
                    throw new InvalidOperationException("An invalid parameter was supplied.");
                }
            }
        }

        public MessageResult ShowDialog(Int32 errorCode, InstallMessage messageType, MessageBoxButtons buttons, MessageBoxIcon icon, params String[] args) {
            using(Record record = new Record(args.Length + 2)) {
                // The record has args.Length + 2 fields: field 1 holds the error code, and args
                // take fields 2 through args.Length + 1.
                record.SetInteger(1, errorCode);

                for(Int32 i = 0; i < args.Length; i++) {
                    record.SetString(2 + i, args[i]);
                }
                try {
                    return _Session.Message((InstallMessage)((Int32)messageType | (Int32)buttons | (Int32)icon), record);
                } catch(InstallerException) {
                    throw new InvalidOperationException("An invalid parameter was supplied.");
                }
            }
        }

        public void ProcessMessage(InstallMessage messageType, Record record) {
            _Session.Message(messageType, record);
        }

        public void DoAction(String action) {
            _Session.DoAction(action);
        }

        public void DoAction(String action, CustomActionData customActionData) {
            _Session.DoAction(action, customActionData);
        }

        public Boolean EvaluateCondition(String condition) {
            return _Session.EvaluateCondition(condition);
        }

        public Boolean EvaluateCondition(String condition, Boolean defaultValue) {
            return _Session.EvaluateCondition(condition, defaultValue);
        }

        /// <summary>
        /// An empty name is rejected with ArgumentNullException as well as null.
        /// </summary>
        public String GetProperty(String propertyName) {
            // Don't handle any exceptions that _Session throws, if we have a problem here
            // at least we'll now know about it:
            if(String.IsNullOrEmpty(propertyName)) throw new ArgumentNullException("propertyName");
            return _Session[propertyName];
        }

        public String GetSourcePath(String folderId) {
            if(String.IsNullOrEmpty(folderId)) throw new ArgumentNullException("folderId");
            return _Session.GetSourcePath(folderId);
        }

        public String GetTargetPath(String folderId) {
            if(String.IsNullOrEmpty(folderId)) throw new ArgumentNullException("folderId");
            return _Session.GetTargetPath(folderId);
        }

        public void SetInstallLevel(Int32 installLevel) {
            _Session.SetInstallLevel(installLevel);
        }

        public void SetProperty(String propertyName, String value) {
            _Session[propertyName] = value;
        }

        public void SetTargetPath(String folderId, String path) {
            _Session.SetTargetPath(folderId, path);
        }

        public ComponentInfoCollection Components {
            get { return _Session.Components; }
        }

        public FeatureInfoCollection Features {
            get { return _Session.Features; }
        }
        #endregion

        /// <summary>
        /// Called by InstallerStateBag before each installer type runs, so later LogMessage lines
        /// name the phase and type.
        /// </summary>
        internal void UpdateTypeContext(InstallPhase phase, String installerTypeQualifiedName) {
            _Phase = phase;
            _CustomActionType = installerTypeQualifiedName;
        }
    }
}
