namespace Nordalix.TemplateManager.Addin
{
    /// <summary>
    /// The by-value overload clears only its own parameter copy; the caller's variable keeps its
    /// value.
    /// </summary>
    public static class ObjectRelease
    {
        /// <summary>
        /// Silent release of the reference to a COM object.
        /// Does not throw an exception.
        /// </summary>
        /// <param name="cObj"></param>
        public static void ReleaseComObject(ref object cObj)
        {
            cObj = null;
        }
        public static void ReleaseComObject(object cObj)
        {
            ReleaseComObject(ref cObj);
        }
    }
}
