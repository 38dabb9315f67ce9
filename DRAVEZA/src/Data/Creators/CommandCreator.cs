using DRAVEZA.Data.Commands;

namespace DRAVEZA.Data.Creators
{
    /// <summary>
    /// Builds one command with the frames it sends.
    /// </summary>
    public abstract class CommandCreator
    {
        public abstract Command Create();
    }
}
