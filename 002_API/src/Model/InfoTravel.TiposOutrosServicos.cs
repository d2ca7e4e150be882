using System.Collections.Generic;
using System;
using System.Data.SqlClient;
using Seguranca;

namespace API.Model
{
	public static partial class InfoTravel 
	{
		public partial class ValorTarifas
		{
			public ValorTarifas() {}
		}
		public class Vehicle
		{
			public string name { get; set; }
			public string code { get; set; }
			public PickUpLocation pickUpLocation { get; set; }
			public DropOffLocation dropOffLocation { get; set; }
			/// <summary>
			/// These dates are not nullable, so a value missing from the input leaves
			/// DateTime.MinValue rather than null.
			/// </summary>
			public DateTime pickUpDate { get; set; }
			public DateTime dropOffDate { get; set; }
			/// <summary>
			/// The @ prefix lets the C# keyword serve as a property name, so the member is still
			/// named "class" when serialized and matched to JSON.
			/// </summary>
			public string @class { get; set; }
			public string model { get; set; }
			public List<VehicleDetail> vehicleDetails { get; set; }
			public RentalCompany rentalCompany { get; set; }
			public string parameter { get; set; }
			public Vehicle() {}
		}

		public class PickUpLocation
		{
			public string code { get; set; }
			public string name { get; set; }
			public Address address { get; set; }
			public Telephone telephone { get; set; }
			public PickUpLocation() {}
		}

		public class VehicleDetail
		{
			public string name { get; set; }
			public string type { get; set; }
			public VehicleDetail() {}
		}

		public class DropOffLocation
		{
			public string code { get; set; }
			public string name { get; set; }
			public Address address { get; set; }
			public Telephone telephone { get; set; }
			public DropOffLocation() {}
		}

		public class RentalCompany
		{
			public string code { get; set; }
			public string name { get; set; }
			public string logo { get; set; }
			public RentalCompany() {}
		}

		public class Insurance
		{
			public string name { get; set; }
			public DateTime date { get; set; }
			/// <summary>
			/// Nothing here checks that endDate is on or after date.
			/// </summary>
			public DateTime endDate { get; set; }
			public Insurance() {}
		}

		public class Experience
		{
			public string name { get; set; }
			public string code { get; set; }
			public DateTime date { get; set; }
			public Experience() {}
		}

		public class Others
		{
			public string name { get; set; }
			public DateTime date { get; set; }
			/// <summary>
			/// Nullable so that "not given" (null) stays distinct from an explicit false.
			/// </summary>
			public bool? onRequest { get; set; }
			public Others() {}
		}
	}
}
