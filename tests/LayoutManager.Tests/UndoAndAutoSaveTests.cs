/*
 * Tests how LimitedStack keeps its bound and how AutoSave.GetFile rotates through its temp file
 * list. The assembly attribute turns off parallel test runs for the whole test assembly, since
 * these tests and DataSourceTests change static state.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LayoutManager.Tests
{
    public class UndoAndAutoSaveTests
    {
        [Fact]
        public void LimitedStackKeepsTheNewestEntriesWithinItsBound()
        {
            var stack = new LimitedStack<int>(3);
            stack.Push(1);
            stack.Push(2);
            stack.Push(3);
            stack.Push(4);

            // Enumeration runs from oldest to newest: pushing 4 onto a full stack of 1, 2, 3
            // dropped 1.
            Assert.Equal(new[] { 2, 3, 4 }, stack);
            Assert.Equal(4, stack.Peek());
            Assert.Equal(4, stack.Pop());
            Assert.Equal(3, stack.Peek());

            // Lowering MaxItems trims the existing entries at once and keeps only the newest one,
            // 3.
            stack.MaxItems = 1;
            Assert.Equal(new[] { 3 }, stack);
            stack.Push(5);
            Assert.Equal(new[] { 5 }, stack);
        }

        [Fact]
        public void AutoSaveWalksTheFiveTempFilesInTurn()
        {
            // The static list is assumed to start empty, with the rotation at its first entry.
            // After the fifth file GetFile wraps around, so seven calls give tmp0 to tmp4, then
            // tmp0 and tmp1.
            for (int i = 0; i < 5; i++)
            {
                AutoSave.mlst_tempfiles.Add("tmp" + i + ".xml");
            }

            var files = new string[7];
            for (int i = 0; i < files.Length; i++)
            {
                files[i] = AutoSave.GetFile();
            }

            Assert.Equal(new[] { "tmp0.xml", "tmp1.xml", "tmp2.xml", "tmp3.xml", "tmp4.xml", "tmp0.xml", "tmp1.xml" }, files);
        }
    }
}
