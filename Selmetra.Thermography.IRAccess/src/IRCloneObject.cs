/*
 * Makes an in-RAM copy of a loadable image's backing file. Both public methods hand off to private
 * helpers. Each helper checks the source's File first as IRFileExObject_internal, then as
 * IRFileExObject, and calls SaveAsRAMFile on whichever matches, passing the logger and
 * progress-bar flag through.
 */
using Selmetra.Thermography.IRAccess1;

namespace Selmetra.Thermography.IRAccess
{
  public class IRCloneObject : IImageCloning
  {
    public IRCloneObject()
    { }

    #region IImageCloning

    /// <summary>
    /// Virtual, so a subclass can replace the copy step. The result is null when src is null or its
    /// File is neither of the two file types.
    /// </summary>
    public virtual IRLoadable Clone(IRLoadable src, IDebuggingLogger log, bool showProgressBar)
    {
      return this.ClonePrivate(src, log, showProgressBar);
    }
    public virtual IRLoadable LoadFromClone(IRLoadable src, IDebuggingLogger log, bool showProgressBar)
    {
      return this.LoadFromClonePrivate(src, log, showProgressBar);
    }

    #endregion

    private IRLoadable ClonePrivate(IRLoadable src, IDebuggingLogger log, bool showProgressBar)
    {
      IRLoadable clone = null;
      if (null != src)
      {
        // The internal type is checked first, so an object matching it never reaches the
        // IRFileExObject branch.
        IRFileExObject_internal internalFile = src.File as IRFileExObject_internal;
        if (null != internalFile)
        {
          clone = internalFile.SaveAsRAMFile(log, showProgressBar);
        }
        else
        {
          IRFileExObject fileEx = src.File as IRFileExObject;
          if (null != fileEx)
          {
            clone = fileEx.SaveAsRAMFile(log, showProgressBar);
          }
        }
      }
      return clone;
    }
    /// <summary>
    /// Takes the same steps as ClonePrivate, so both interface methods return the same kind of RAM
    /// copy for the same input.
    /// </summary>
    private IRLoadable LoadFromClonePrivate(IRLoadable src, IDebuggingLogger log, bool showProgressBar)
    {
      IRLoadable clone = null;
      if (null != src)
      {
        IRFileExObject_internal internalFile = src.File as IRFileExObject_internal;
        if (null != internalFile)
        {
          clone = internalFile.SaveAsRAMFile(log, showProgressBar);
        }
        else
        {
          IRFileExObject fileEx = src.File as IRFileExObject;
          if (null != fileEx)
          {
            clone = fileEx.SaveAsRAMFile(log, showProgressBar);
          }
        }
      }
      return clone;
    }
  }
}
