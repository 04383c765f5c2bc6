/*
 * Exercises three helpers, each test in a fresh temp folder named by a new Guid where folders are
 * involved. PropertyHelper's serialized text must read back, and its empty forms must give a
 * usable object. DirectoryCleanup's recursive delete must clear a read-only file, while its
 * non-recursive delete must fail and leave the tree. PluginModelFactory must wrap a class marked
 * PluginViewModel in a generated subclass that raises PropertyChanged for virtual properties,
 * calls the change hook with the old value, adds command properties for suitable methods and
 * passes Dispose through only once.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using PIIVaultMelletraPlugin;
using PluginUtil;
using PluginUtil.Mvvm;
using Xunit;

namespace Tests
{
    public class PluginUtilTests
    {
        [Fact]
        public void SerializedPropertiesReadBackAndEmptyTextGivesDefaults()
        {
            // Null, empty text and the JSON literal null each give an object whose RowCount is 3,
            // so none of these three forms yields null.
            var json = new MyDataReaderProperties { RowCount = 7 }.Serialize();

            Assert.Equal(7, PropertyHelper.Deserialize<MyDataReaderProperties>(json).RowCount);
            Assert.Equal(3, PropertyHelper.Deserialize<MyDataReaderProperties>(null).RowCount);
            Assert.Equal(3, PropertyHelper.Deserialize<MyDataReaderProperties>("").RowCount);
            Assert.Equal(3, PropertyHelper.Deserialize<MyDataReaderProperties>("null").RowCount);
        }

        [Fact]
        public void RecursiveDeleteRemovesTreeWithReadOnlyFile()
        {
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var sub = Directory.CreateDirectory(Path.Combine(root, "sub")).FullName;
            var file = Path.Combine(sub, "locked.txt");
            File.WriteAllText(file, "x");
            // Making the file read-only checks that the recursive delete still removes it along
            // with both folders.
            File.SetAttributes(file, FileAttributes.ReadOnly);

            DirectoryCleanup.DeleteDirectory(root, true);

            Assert.False(Directory.Exists(root));
        }

        [Fact]
        public void NonRecursiveDeleteOfFolderWithSubfolderThrows()
        {
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            // The finally block removes the tree whether or not the assertions hold, so a failed
            // run leaves no folder behind.
            try
            {
                Assert.ThrowsAny<IOException>(() => DirectoryCleanup.DeleteDirectory(root, false));
                Assert.True(Directory.Exists(Path.Combine(root, "sub")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [PluginViewModel]
        public class SampleViewModel : IDisposable
        {
            /// <summary>
            /// These plain fields record what the generated subclass calls, so the test can count
            /// hook, command and Dispose calls.
            /// </summary>
            public int DisposeCount;
            public string ChangedFrom = "none";
            public int SaveCount;

            public virtual string Title { get; set; }

            /// <summary>
            /// The test expects this protected hook to receive the value Title had before the
            /// change, here first.
            /// </summary>
            protected void OnTitleChanged(string oldValue)
            {
                ChangedFrom = oldValue;
            }

            public object Selected;
            public object Loaded;

            public virtual int Count { get; set; }

            /// <summary>
            /// Count has an internal hook with an empty body. The test only checks that the value
            /// round-trips through the subclass.
            /// </summary>
            internal void OnCountChanged(int oldValue)
            {
            }

            public void Save()
            {
                SaveCount++;
            }

            public void Select(object item)
            {
                Selected = item;
            }

            public Task Load(object item)
            {
                Loaded = item;
                return Task.FromResult(0);
            }

            /// <summary>
            /// The test expects no MoveCommand for this method, whose one parameter is an int. Save
            /// with no parameter, Select with an object and Load returning a Task each get a
            /// command.
            /// </summary>
            public void Move(int steps)
            {
            }

            public void Dispose()
            {
                DisposeCount++;
            }
        }

        public class UnmarkedViewModel : IDisposable
        {
            public void Dispose()
            {
            }
        }

        [Fact]
        public void FactoryModelRaisesChangesRunsCommandsAndDisposesOnce()
        {
            var model = PluginModelFactory<SampleViewModel>.Create(() => new SampleViewModel { Title = "first" });
            // A second Create for the same class gives an object of the same generated type.
            Assert.Same(model.GetType(), PluginModelFactory<SampleViewModel>.Create(() => new SampleViewModel()).GetType());
            // Count is set before the handler is attached, so the handler sees only Title changes.
            model.Count = 2;
            Assert.Equal(2, model.Count);
            var raised = 0;
            ((INotifyPropertyChanged)model).PropertyChanged += (s, e) => { Assert.Equal("Title", e.PropertyName); raised++; };

            model.Title = "second";
            Assert.Equal(1, raised);
            Assert.Equal("first", model.ChangedFrom);

            // Setting the value Title already holds raises nothing, leaving the count at 1.
            model.Title = "second";
            Assert.Equal(1, raised);

            Execute(model, "SaveCommand", null);
            Assert.Equal(1, model.SaveCount);
            Execute(model, "SelectCommand", "row");
            Assert.Equal("row", model.Selected);
            Execute(model, "LoadCommand", "file");
            Assert.Equal("file", model.Loaded);
            Assert.Null(model.GetType().GetProperty("MoveCommand"));

            ((IDisposable)model).Dispose();
            ((IDisposable)model).Dispose();
            // Two Dispose calls through the interface reach the class's Dispose only once.
            Assert.Equal(1, model.DisposeCount);
        }

        /// <summary>
        /// Finds the command property by name through reflection and runs it with the given
        /// parameter.
        /// </summary>
        private static void Execute(object model, string commandName, object parameter)
        {
            ((ICommand)model.GetType().GetProperty(commandName).GetValue(model)).Execute(parameter);
        }

        [Fact]
        public void FactoryRefusesClassWithoutAttribute()
        {
            // A class without the PluginViewModel attribute is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => PluginModelFactory<UnmarkedViewModel>.Create(() => new UnmarkedViewModel()));
        }
    }
}
