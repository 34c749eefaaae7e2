namespace zaldeLix.Helpers
{
	/// <summary>
	/// This class is used as an abstract base class for all helpers.
	/// </summary>
	public abstract class Helper
	{
		protected bool _isInitialized;
		
		public abstract void Initialize ();
		
		public virtual void Destroy ()
		{
		}
	}
}
