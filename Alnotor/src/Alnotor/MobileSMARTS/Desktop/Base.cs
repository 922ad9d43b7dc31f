using System;
using System.Collections.Generic;

namespace Alnotor.MobileSMARTS.Desktop
{
    internal class Base
    {
        public string Alias { get; set; }

        /// <summary>
        /// Шаблон имени БД. 
        /// Для Build4 = $some_folder
        /// Для более новых - {ProjectName}.{Optimore}.{VersionNumber}
        /// </summary>
        public string NameTemplate { get; set; }


        /// <summary>
        /// Минимальная для этой БД версия движка
        /// </summary>
        public Version ConfMinVersion { get; set; }

        /// <summary>
        /// Максимальная для этой БД версия движка
        /// </summary>
        public Version ConfMaxVersion { get; set; }


        public string FolderName { get; set; }
        public string Server { get; set; }
        public string Database { get; set; }
        public string HandlingName { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// Показывать версию в Preferences.dll.cfg как строку (для 1.3 и 2.0) больших, чем 2.1.0.0
        /// </summary>
        public bool ShowVersionAsString { get; set; }

        public string Description { get; set; }
        public Version MinVersion { get; set; }
        public Version MaxVersion { get; set; }

        private List<Base> alternatives = new List<Base>();
        public List<Base> Alternatives => alternatives;

        /// <summary>
        /// Создана при обновлении этого экземпляра алиаса
        /// Получается что для таких будут автоматически выставлены более высокие версии
        /// </summary>
        public bool AutoBase { get; set; }

        /// <summary>
        /// Shallow copy of the descriptive fields; ConfMinVersion, ConfMaxVersion, Server,
        /// Database, AutoBase and Alternatives are not copied, and Alternatives starts empty.
        /// </summary>
        public Base Copy()
        {
            Base nb = new Base();
            nb.Alias = Alias;
            nb.Description = Description;
            nb.NameTemplate = NameTemplate;
            nb.FolderName = FolderName;
            nb.HandlingName = HandlingName;
            nb.MaxVersion = MaxVersion;
            nb.MinVersion = MinVersion;
            nb.Version = Version; 
            nb.ShowVersionAsString = ShowVersionAsString;
            return nb;
        }
    }
}
