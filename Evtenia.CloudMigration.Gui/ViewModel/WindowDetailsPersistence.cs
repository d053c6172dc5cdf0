namespace Evtenia.CloudMigration.Gui.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Collections.ObjectModel;
    using System.Xml;
    using System.Xml.Serialization;

    using log4net;

    using Evtenia.CloudMigration.Coordinator;
    using Evtenia.CloudMigration.Gui.ViewModel.Serializable;

    using Window = Evtenia.CloudMigration.Gui.ViewModel.Serializable.Window;

    /// <summary>
    /// Manage saving and retrieving the users adjustments to fields, sort order, and window size and position
    /// </summary>
    public class WindowDetailsPersistence
    {
        #region Private Members

        /// <summary>
        /// Storage key under which the serialized window settings are saved and loaded.
        /// </summary>
        private const string WindowSettings = "WindowSettings";

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Public Members

        /// <summary>
        /// Gets a reference to the migration interface
        /// </summary>
        private IMigrationCoordinator MigrationCoordinator { get; set; }
        #endregion

        #region Internal Members

        /// <summary>
        /// Gets a reference to the window settings
        /// </summary>
        internal Window Settings { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the WindowDetailsPersistence class
        /// </summary>
        /// <param name="coordinator">the migration coordinator interface</param>
        public WindowDetailsPersistence(IMigrationCoordinator coordinator)
        {
            if (coordinator == null)
            {
                throw new ArgumentNullException("coordinator");
            }

            this.MigrationCoordinator = coordinator;
            // Loading in the constructor guarantees Settings is never null once an instance
            // exists.
            this.LoadPersistedWindowSettings();
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Saves the details of the window
        /// </summary>
        /// <param name="viewColumns">the column details</param>
        internal void UpdateColumnSettings(ObservableCollection<DataGridColumn> viewColumns)
        {
            // This only changes the in-memory settings; nothing is stored until
            // PersistWindowSettings is called.
            this.Settings.Columns = ConvertToSerializable(viewColumns);
        }

        /// <summary>
        /// Saves the details of the window
        /// </summary>
        internal void PersistWindowSettings()
        {
            var serializedSettings = Serialize(this.Settings);
            this.MigrationCoordinator.SaveWindowDetails(WindowSettings, serializedSettings);
        }

        /// <summary>
        /// Retrieve the persisted window settings
        /// </summary>
        internal void LoadPersistedWindowSettings()
        {
            /* Retrieve persisted settings */
            string serialized = this.MigrationCoordinator.GetWindowDetails(WindowSettings);

            if (serialized == null)
            {/* Nothing was found - need to initialize an empty */
                this.Settings = new Window();
                return;
            }

            /* something was retrieved - it should be an instance of the persisted settings */
            var retrieved = Deserialize<Window>(serialized);
            // Stored settings with no columns, or with a zero grid portion, height or width, are
            // thrown away and defaults are used in their place, so a bad layout is never restored.
            if ((retrieved == null) ||
                (retrieved.Columns == null) || (retrieved.Columns.Count() == 0) ||
               (Math.Abs(retrieved.GridPortion) < double.Epsilon ) ||
               (Math.Abs(retrieved.Height) < double.Epsilon ) ||
               (Math.Abs(retrieved.Width) < double.Epsilon ))
            {/* This isn't an expected type - create a new empty one */
                this.Settings = new Window();
                return;
            }

            /* Store in our structure */
            this.Settings = retrieved;
        }

        /// <summary>
        /// Converts column information into a list of serializable view models
        /// </summary>
        /// <param name="viewColumns">the columns</param>
        /// <returns>the serializable model</returns>
        internal static List<Column> ConvertToSerializable(ObservableCollection<DataGridColumn> viewColumns)
        {
            var results = new List<Column>();

            foreach (var viewColumn in viewColumns)
            {
                // Only Hidden columns are skipped; Collapsed columns are still saved.
                if (viewColumn.Visibility == Visibility.Hidden)
                {
                    continue;
                }

                var column = new Column
                                 {
                                     Name = viewColumn.SortMemberPath,
                                     DisplayIndex = viewColumn.DisplayIndex,
                                     Width = Math.Round(viewColumn.ActualWidth, 0)
                                 };

                results.Add(column);
            }

            return results;
        }

        /// <summary>
        /// Serializes an object
        /// </summary>
        /// <typeparam name="T">object type</typeparam>
        /// <param name="instance">object instance</param>
        /// <returns>serialized string</returns>
        internal static string Serialize<T>(T instance)
        {
            // The runtime type, not T, sets the serializer, so derived instances keep their own
            // members.
            var serializer = new XmlSerializer(instance.GetType());

            using (var textWriter = new StringWriter())
            {
                serializer.Serialize(textWriter, instance);
                return textWriter.ToString();
            }
        }

        /// <summary>
        /// Deserializes an object from a string
        /// </summary>
        /// <typeparam name="T">instance of the object we are looking to deserialize</typeparam>
        /// <param name="serialized">the serialized object</param>
        /// <returns>the actual instance</returns>
        internal static T Deserialize<T>(string serialized) where T : new()
        {
            // Empty input or any failure returns a fresh default instance instead of null or an
            // exception; failures are logged.
            T instance = new T();

            try
            {
                var serializer = new XmlSerializer(instance.GetType());

                if (!String.IsNullOrEmpty(serialized))
                {
                    using (var textReader = new StringReader(serialized))
                    using (var xmlReader = XmlReader.Create(textReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        instance = (T)serializer.Deserialize(xmlReader);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Failed to deserialize object of type {0}", typeof(T)), exception);
            }

            return instance;
        }
        #endregion
    }
}
