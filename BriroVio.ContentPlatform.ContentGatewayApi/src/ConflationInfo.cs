using System.Collections.Generic;

namespace BriroVio.ContentPlatform.ContentGatewayApi
{
	/// <summary>
	/// Represents conflation information that can be supported by a given CMA. 
	/// </summary>
	public class ConflationInfo
	{
		/// <summary>
		/// Keyed by feed byte; the inner map's int pairs carry no meaning in this class, so callers
		/// define what key and value hold.
		/// </summary>
		private IDictionary<byte, IDictionary<int, int>> feedConflationIntervalMap;
		private IList<int> conflationIntervalList;
		private IList<ConflationType> conflationTypeList;

		/// <summary>
		/// dynamic conflation available
		/// </summary>
		public bool IsDynamicConflationAvailable;

		/// <summary>
		/// Creates a new instance of <see cref="ConflationInfo"/>.
		/// </summary>
		public ConflationInfo()
		{
		}

		/// <summary>
		/// map of conflation intervals per feed
		/// </summary>
		public IDictionary<byte, IDictionary<int, int>> FeedConflationIntervalMap
		{
			get
			{
				// Lazily created so the getter never returns null, even after the setter was given
				// null; the next read then makes a fresh empty map.
				if (this.feedConflationIntervalMap == null)
				{
					this.feedConflationIntervalMap = new Dictionary<byte, IDictionary<int, int>>();
				}

				return this.feedConflationIntervalMap;
			}
			set
			{
				this.feedConflationIntervalMap = value;
			}
		}

		/// <summary>
		/// list of conflation intervals
		/// </summary>
		public IList<int> ConflationIntervalList
		{
			get
			{
				// Same lazy rule: a null assignment becomes a new empty list on the next read.
				if (this.conflationIntervalList == null)
				{
					this.conflationIntervalList = new List<int>();
				}

				return this.conflationIntervalList;
			}
			set
			{
				this.conflationIntervalList = value;
			}
		}

		/// <summary>
		/// list of conflation types
		/// </summary>
		public IList<ConflationType> ConflationTypeList
		{
			get
			{
				if (this.conflationTypeList == null)
				{
					this.conflationTypeList = new List<ConflationType>();
				}

				return this.conflationTypeList;
			}
			set
			{
				this.conflationTypeList = value;
			}
		}
	}
}
