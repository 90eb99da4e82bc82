// Small replacement of the drawing library's recent-files classes (namespace DalriNiaCommon), written from their callers
// (BelleBex's ucDraw) only.
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace DalriNiaCommon
{
    // Liste des fichiers récents (gardée dans les réglages) et son sous-menu
    public class MruManager
    {
        private const int MaxFiles = 10;
        private readonly List<string> files;
        private readonly MenuItem menu;

        public event EventHandler<MruFileOpenEventArgs> FileSelected;

        public MruManager(List<string> files, MenuItem menu)
        {
            this.files = files;
            this.menu = menu;
            Rebuild();
        }

        public void Add(string fileName)
        {
            files.RemoveAll(f => string.Equals(f, fileName, StringComparison.OrdinalIgnoreCase));
            files.Insert(0, fileName);
            if (files.Count > MaxFiles)
                files.RemoveRange(MaxFiles, files.Count - MaxFiles);
            Rebuild();
        }

        public void Delete(string fileName)
        {
            files.RemoveAll(f => string.Equals(f, fileName, StringComparison.OrdinalIgnoreCase));
            Rebuild();
        }

        // Le sous-menu est refait en entier : un nouveau gestionnaire sur le même menu remplace les entrées de l'ancien
        private void Rebuild()
        {
            menu.Items.Clear();
            foreach (string file in files)
            {
                MenuItem item = new MenuItem();
                item.Header = file.Replace("_", "__");
                item.Click += (s, e) => FileSelected?.Invoke(this, new MruFileOpenEventArgs(file));
                menu.Items.Add(item);
            }
            menu.IsEnabled = files.Count > 0;
        }
    }

    public class MruFileOpenEventArgs : EventArgs
    {
        public MruFileOpenEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }
}
