using GalbeRio.Lib3;

namespace RadioPlayer
{
	/// <summary>
	/// One station, kept as a &lt;station&gt; element of the list that Stations loads and saves.
	/// </summary>
	internal class Station
	{
		private XmlRecord _record;

		public Station(XmlRecord record)
		{
			this._record = record;
		}

		public string Name
		{
			get { return this._record["name"]; }
			set { this._record["name"] = value; }
		}

		public string Url
		{
			get { return this._record["url"]; }
			set { this._record["url"] = value; }
		}

		public int Order
		{
			get { return this._record["order"]; }
			set { this._record["order"] = value; }
		}

		public void Delete()
		{
			this._record.Delete();
		}
	}
}
