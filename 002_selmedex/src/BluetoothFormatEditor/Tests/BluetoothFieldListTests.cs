/*
 * Checks only that GetFullFieldList returns without throwing; the returned format is not
 * inspected.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Selmedex.BluetoothFormatEditor;

namespace Selmedex.BluetoothFormatEditor.Tests
{
    [TestClass()]
    public class BluetoothFieldListTests
    {
        [TestMethod()]
        public void GetFullFieldListTest()
        {
            CustomBluetoothFormat format = BluetoothFieldList.GetFullFieldList();
        }
    }
}
