/*
 * Defines what managed installer classes can do with the running Windows Installer session. They
 * can read and set properties, folder paths and the install level, evaluate conditions and run
 * actions. They can also send log lines, progress updates and dialogs. InstallerContext implements
 * it over a Session, and ManagedInstaller.InstallerContext hands that instance to installer code.
 */
using System;
using System.Windows.Forms;
using Microsoft.Deployment.WindowsInstaller;

namespace SolbeNex.Configuration.Install {
    public interface IInstallerContext {
        Session Session { get; }
        Database Database { get; }
        ComponentInfoCollection Components { get; }
        FeatureInfoCollection Features { get; }

        void StartAction(String action, String description, String actionDataFormat);

        void LogMessage(String message, params Object[] args);

        void ReportDetails(Int32 progressBarTicks, params String[] values);

        /// <summary>
        /// Shows a dialog whose text comes from messageTemplate in record field 0, with args
        /// filling fields 1 onward; buttons and icon are merged into the message type.
        /// </summary>
        MessageResult ShowDialog(String messageTemplate, InstallMessage messageType, MessageBoxButtons buttons, MessageBoxIcon icon, params String[] args);

        /// <summary>
        /// Like the template form, but the message is named by errorCode in record field 1 and args
        /// start at field 2.
        /// </summary>
        MessageResult ShowDialog(Int32 errorCode, InstallMessage messageType, MessageBoxButtons buttons, MessageBoxIcon icon, params String[] args);

        void ProcessMessage(InstallMessage messageType, Record record);

        void DoAction(String action);

        void DoAction(String action, CustomActionData customActionData);

        Boolean EvaluateCondition(String condition);

        Boolean EvaluateCondition(String condition, Boolean defaultValue);

        String GetProperty(String propertyName);

        String GetSourcePath(String folderId);

        String GetTargetPath(String folderId);

        void SetInstallLevel(Int32 installLevel);

        void SetProperty(String propertyName, String value);

        void SetTargetPath(String folderId, String path);

        Record CreateRecord(Int32 fieldCount);

        Record CreateRecord(params Object[] fields);
    }
}
