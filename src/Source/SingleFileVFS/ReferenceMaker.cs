namespace SaveIt.SingleFileVFS
{
    /// <summary>
    /// Wraps an object saved at the top of a VFSSaveContext.
    /// </summary>
    public class ReferenceMaker
    {
        public object Data;

        public ReferenceMaker( ) { }

        public ReferenceMaker( object data )
        {
            Data = data;
        }
    }
}
