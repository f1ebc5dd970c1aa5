/*
 * A bindable wrapper around one organization link, with selection and read-only flags. Each setter
 * assigns through SetField, which it inherits from ObservableBase, rather than writing the field
 * directly.
 */
namespace JalvaLix.Core.ViewModels
{
	using Domain;

	public class OrganizationViewModel : ObservableBase, IOrganizationViewModel
	{
		OrganizationLink organizationLink;
		bool isSelected;
		bool readOnly;

		public OrganizationViewModel()
		{

		}

		public OrganizationLink Organization
		{
			get { return this.organizationLink; }
			set { this.SetField(ref this.organizationLink, value); }
		}

		public bool IsSelected
		{
			get { return this.isSelected; }
			set { this.SetField(ref this.isSelected, value); }
		}

		public bool ReadOnly
		{
			get { return this.readOnly; }
			set { this.SetField(ref this.readOnly, value); }
		}
	}
}
