/*
 * Decides which properties an editing surface sees for a NumericViewDescriptor and describes each
 * one's type, category, help text and default. The constructor passes the instance to
 * GetPropertyDescriptors, which combines base-class factory helpers with the local Create methods
 * and hands the finished collection to InitializePropertyDescriptors. Which properties appear
 * depends on three things: whether localization is available, whether the view is read-only, and
 * whether it sits under a ParameterGroupDescriptor. The choice is made from the descriptor's state
 * at construction time.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.NumericView;

namespace Obtanix.ToolKitWpf.Tool.NumericView
{
	internal class NumericViewDescriptorTypeDescriptor : ControlDescriptorTypeDescriptor
	{
		#region Public Methods
		/// <summary>
		/// The descriptor is only used to choose the property set; this class keeps no reference to
		/// it.
		/// </summary>
		public NumericViewDescriptorTypeDescriptor(NumericViewDescriptor descriptor)
		{
			InitializePropertyDescriptors(GetPropertyDescriptors(descriptor));
		}
		#endregion Public Methods

		#region Private Methods
		private PropertyDescriptorCollection GetPropertyDescriptors(NumericViewDescriptor descriptor)
		{
			// Properties are appended in a fixed order, and that order carries into the array
			// handed to the collection.
			List<PropertyDescriptor> propDescriptors = new List<PropertyDescriptor>()
			{
				CreateIdentifierPropertyDescriptor(typeof(NumericViewDescriptor)),
				CreateNumberFormatPropertyDescriptor(typeof(NumericViewDescriptor)),
				CreateUnitsPropertyDescriptor(typeof(NumericViewDescriptor))
			};
			// Both conditions must hold. If no localization add-in is assigned, Enumeration is
			// hidden even for an enumeration that can localize.
			if (LocalizationProvider.AddInAssigned && descriptor.Enumeration.CanLocalize)
			{
				propDescriptors.Add(CreateEnumerationPropertyDescriptor());
			}
			// A read-only view leaves out all four increment properties, so only editable views
			// expose the spin-button settings.
			if (!descriptor.ReadOnly)
			{
				propDescriptors.Add(CreateAllowFastIncrementPropertyDescriptor());
				propDescriptors.Add(CreateAllowSlowIncrementPropertyDescriptor());
				propDescriptors.Add(CreateFastIncrementPercentagePropertyDescriptor());
				propDescriptors.Add(CreateSlowIncrementPercentagePropertyDescriptor());
			}
			propDescriptors.Add(CreateUpdateContinuouslyPropertyDescriptor(typeof(NumericViewDescriptor)));
			propDescriptors.Add(CreateUpdatePriorityPropertyDescriptor(typeof(NumericViewDescriptor)));
			propDescriptors.Add(CreateDevicePropertyDescriptor(typeof(NumericViewDescriptor)));
			propDescriptors.Add(CreateParameterNamePropertyDescriptor(typeof(NumericViewDescriptor)));
			propDescriptors.Add(CreateSidHelpInformationPropertyDescriptor(typeof(NumericViewDescriptor)));
			// Inside a parameter group, the identifier position, size, location and value width
			// are not offered. Outside one, all four are appended after the update, device,
			// parameter and help properties.
			if (!descriptor.IsParentedBy(typeof(ParameterGroupDescriptor)))
			{
				propDescriptors.Add(CreateIdentifierPositionPropertyDescriptor(typeof(NumericViewDescriptor)));
				propDescriptors.Add(CreateSizePropertyDescriptor(typeof(NumericViewDescriptor)));
				propDescriptors.Add(CreateLocationPropertyDescriptor(typeof(NumericViewDescriptor)));

				propDescriptors.Add(CreateValueWidthPropertyDescriptor());
			}

			// ToArray copies the list, so the collection gets the properties exactly as selected
			// above.
			return new PropertyDescriptorCollection(propDescriptors.ToArray());
		}

		private PropertyDescriptor CreateAllowFastIncrementPropertyDescriptor()
		{
			// Both spin-button visibility flags default to false.
			return CreatePropertyDescriptorDefaultDisplayName(typeof(NumericViewDescriptor), typeof(bool),
				BehaviorCategoryName, "AllowFastIncrement",
				"Determines if the fast increment spin buttons are visible.",
				false);
		}

		private PropertyDescriptor CreateAllowSlowIncrementPropertyDescriptor()
		{
			return CreatePropertyDescriptorDefaultDisplayName(typeof(NumericViewDescriptor), typeof(bool),
				BehaviorCategoryName, "AllowSlowIncrement",
				"Determines if the slow increment spin buttons are visible.",
				false);
		}

		private PropertyDescriptor CreateFastIncrementPercentagePropertyDescriptor()
		{
			// The fast step defaults to 10 percent and the slow step to 1 percent, ten times
			// smaller.
			return CreatePropertyDescriptorDefaultDisplayName(typeof(NumericViewDescriptor), typeof(uint),
				BehaviorCategoryName, "FastIncrementPercentage",
				"Defines the speed that the fast spin button will increment/decrement the value, expressed as a percentage.",
				(uint)10);
		}

		private PropertyDescriptor CreateSlowIncrementPercentagePropertyDescriptor()
		{
			return CreatePropertyDescriptorDefaultDisplayName(typeof(NumericViewDescriptor), typeof(uint),
				BehaviorCategoryName, "SlowIncrementPercentage",
				"Defines the speed that the slow spin button will increment/decrement the value, expressed as a percentage.",
				(uint)1);
		}

		private PropertyDescriptor CreateEnumerationPropertyDescriptor()
		{
			// Unlike the increment and width properties, this one sits in the appearance category
			// and has a null default.
			return CreatePropertyDescriptorDefaultDisplayName(typeof(NumericViewDescriptor), typeof(LocalizedEnumeration),
				AppearanceCategoryName, "Enumeration",
				"Localization indices for the enumeration.",
				null);
		}

		private PropertyDescriptor CreateValueWidthPropertyDescriptor()
		{
			// The default is cast to uint because a plain 100 would box as int and not match the
			// declared uint property type; the increment defaults above are cast the same way, so
			// their boxed type is uint.
			return CreatePropertyDescriptorDefaultDisplayName(typeof(NumericViewDescriptor), typeof(uint),
				LayoutCategoryName, "ValueWidth",
				"Determines the width in pixels of the value part of the component.",
				(uint)100);
		}
		#endregion Private Methods
	}
}
