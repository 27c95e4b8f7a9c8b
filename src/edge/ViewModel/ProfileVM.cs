/*
 * Holds a person's profile for binding: name, postal address, date of birth, mobile phone, email
 * and two decimal ratings. Each setter stores the value and then calls OnPropertyChanged. No
 * setter checks or converts the value, and none compares it with the old one, so setting an equal
 * value still makes the call.
 */
using System;

namespace edge.ViewModel
{
	public class ProfileVM : BaseModel
	{
		private string firstName;public string FirstName { get { return firstName; } set { firstName = value; OnPropertyChanged(); } }
		private string lastName;public string LastName { get { return lastName; } set { lastName = value; OnPropertyChanged(); } }
		private string street1;public string Street1 { get { return street1; } set { street1 = value; OnPropertyChanged(); } }
		private string street2;public string Street2 { get { return street2; } set { street2 = value; OnPropertyChanged(); } }
		private string city;public string City { get { return city; } set { city = value; OnPropertyChanged(); } }
		private string state;public string State { get { return state; } set { state = value; OnPropertyChanged(); } }
		private string postalCode;public string PostalCode { get { return postalCode; } set { postalCode = value; OnPropertyChanged(); } }
		private string country;public string Country { get { return country; } set { country = value; OnPropertyChanged(); } }
		/// <summary>
		/// Nullable, so a profile with no date of birth holds null rather than DateTime.MinValue.
		/// </summary>
		private DateTime? dateOfBirth;public DateTime? DateOfBirth { get { return dateOfBirth; } set { dateOfBirth = value; OnPropertyChanged(); } }
		private string mobilePhone;public string MobilePhone { get { return mobilePhone; } set { mobilePhone = value; OnPropertyChanged(); } }
		private string email;public string Email { get { return email; } set { email = value; OnPropertyChanged(); } }
		/// <summary>
		/// These ratings are decimal here, while RatingsVM keeps the header and heeler ratings as
		/// strings.
		/// </summary>
		private decimal headerRating;public decimal HeaderRating { get { return headerRating; } set { headerRating = value; OnPropertyChanged(); } }
		private decimal heelerRating;public decimal HeelerRating { get { return heelerRating; } set { heelerRating = value; OnPropertyChanged(); } }
	}
}
