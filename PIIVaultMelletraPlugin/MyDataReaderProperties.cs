/*
 * Reader settings; RowCount is 3 on a new instance.
 */
namespace PIIVaultMelletraPlugin
{
    public class MyDataReaderProperties
    {
        public MyDataReaderProperties()
        {
            RowCount = 3;
        }

        public int RowCount { get; set; }
    }
}
