/*
 * Builds the SQL text on first read. While the stored text is null or empty, reading SqlCommand
 * calls GenerateCommand, and a subclass can assign the text directly to skip generation.
 */
namespace Weltezo.Data.SqlCommand
{
    public abstract class LazyCommand : Command
    {
        protected abstract void GenerateCommand();
        public override string SqlCommand
        {
            get
            {
                if (string.IsNullOrEmpty(base.SqlCommand))
                {
                    GenerateCommand();
                }
                return base.SqlCommand;
            }
            protected set
            {
                base.SqlCommand = value;
            }
        }
    }
}
