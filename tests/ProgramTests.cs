/*
 * Runs the program's entry point twice in a new temporary directory, then reads the mapped rows
 * back and expects one row per run, keyed 1 and 2.
 */
namespace FluentMappingModel1.Tests
{
    using System.IO;
    using System.Linq;
    using System.Reflection;

    using Xunit;

    public class ProgramTests
    {
        [Fact]
        public void EachRunBringsTheSchemaInLineAndStoresOneMoreRow()
        {
            // Starting in an empty directory means the first run finds no database file left over
            // from earlier test runs.
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
            MethodInfo main = typeof(MyFluentContext).Assembly.EntryPoint;
            main.Invoke(null, new object[] { new string[0] });
            main.Invoke(null, new object[] { new string[0] });

            using (MyFluentContext context = new MyFluentContext())
            {
                string[] rows = context.MyFirstPersistentClasses.Select(x => x.PrimaryKey + " " + x.Name + " " + x.FriendsCount).ToArray();
                Assert.Equal(new[] { "1 Name 12", "2 Name 12" }, rows);
            }
        }
    }
}
