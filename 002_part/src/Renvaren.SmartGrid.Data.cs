using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Renvaren.Controls.SmartGrid
{
	/// <summary>The values of a row's data object by name, read and written through property descriptors.</summary>
	public class Mapping
	{
		PropertyDescriptorCollection m_properties;

		public Mapping(PropertyDescriptorCollection properties)
		{
			m_properties = properties;
		}

		/// <summary>Names of the values, in column order.</summary>
		public string[] Names
		{
			get
			{
				string[] names = new string[m_properties.Count];
				for (int i = 0; i < names.Length; ++i) names[i] = m_properties[i].Name;
				return names;
			}
		}

		/// <summary>The value of that name in the data object, null when the mapping has no such name.</summary>
		public object GetValue(object data, string name)
		{
			PropertyDescriptor pd = m_properties[name];
			return pd == null ? null : pd.GetValue(data);
		}

		/// <summary>Writes the value, converted to the type of the named value, into the data object.</summary>
		public void SetValue(object data, string name, object value)
		{
			PropertyDescriptor pd = m_properties[name];
			Type type = Nullable.GetUnderlyingType(pd.PropertyType) ?? pd.PropertyType;
			if (value != null && !type.IsInstanceOfType(value))
			{
				value = Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
			}
			pd.SetValue(data, value);
		}
	}

	/// <summary>Database connector: reads the records of an ADO.NET command for SmartGrid.LoadData.</summary>
	public class DataConnector : IDisposable
	{
		IDbCommand m_command = null;
		IDataReader m_reader = null;
		Mapping m_mapping = null;
		object m_current = null;
		bool m_bIsDesignTime = false;
		bool m_bOpenedConnection = false;	// the connection was closed before Open

		/// <summary>The command whose records are read.</summary>
		public IDbCommand Command
		{
			get { return m_command; }
			set { m_command = value; }
		}

		public bool IsDesignTime
		{
			get { return m_bIsDesignTime; }
			set { m_bIsDesignTime = value; }
		}

		public bool IsOpen
		{
			get { return m_reader != null; }
		}

		/// <summary>Names of the reader's fields, mapping the values of Current.</summary>
		public Mapping Mapping
		{
			get { return m_mapping; }
		}

		/// <summary>The values of the current record.</summary>
		public object Current
		{
			get { return m_current; }
		}

		/// <summary>Executes the command; false when there is no command or at design time.</summary>
		public bool Open()
		{
			if (m_command == null || m_bIsDesignTime) return false;

			m_bOpenedConnection = m_command.Connection.State == ConnectionState.Closed;
			if (m_bOpenedConnection) m_command.Connection.Open();
			m_reader = m_command.ExecuteReader();

			PropertyDescriptor[] fields = new PropertyDescriptor[m_reader.FieldCount];
			for (int i = 0; i < fields.Length; ++i)
			{
				fields[i] = new FieldDescriptor(m_reader.GetName(i), i, m_reader.GetFieldType(i));
			}
			m_mapping = new Mapping(new PropertyDescriptorCollection(fields));
			return true;
		}

		/// <summary>Reads the next record into Current; false at the end.</summary>
		public bool MoveNext()
		{
			if (m_reader == null || !m_reader.Read()) return false;
			object[] values = new object[m_reader.FieldCount];
			m_reader.GetValues(values);
			m_current = values;
			return true;
		}

		public void Close()
		{
			if (m_reader != null)
			{
				m_reader.Close();
				m_reader = null;
			}
			if (m_bOpenedConnection)
			{
				m_command.Connection.Close();
				m_bOpenedConnection = false;
			}
		}

		public void Dispose()
		{
			Close();
		}

		/// <summary>A field of the records: the value at its index in a record's values.</summary>
		class FieldDescriptor : PropertyDescriptor
		{
			int m_nIndex;
			Type m_type;

			public FieldDescriptor(string name, int index, Type type) : base(name, null)
			{
				m_nIndex = index;
				m_type = type;
			}

			public override object GetValue(object component)
			{
				return ((object[])component)[m_nIndex];
			}

			public override void SetValue(object component, object value)
			{
				((object[])component)[m_nIndex] = value;
			}

			public override Type PropertyType
			{
				get { return m_type; }
			}

			public override Type ComponentType
			{
				get { return typeof(object[]); }
			}

			public override bool IsReadOnly
			{
				get { return false; }
			}

			public override bool CanResetValue(object component)
			{
				return false;
			}

			public override void ResetValue(object component)
			{
			}

			public override bool ShouldSerializeValue(object component)
			{
				return false;
			}
		}
	}

	/// <summary>Conversions for LoadXml: properties from their strings, image lists of the grid's container.</summary>
	public class Conversion
	{
		ISite m_site;

		/// <summary>Set by LoadXml for the designer.</summary>
		public static SmartGrid.DesignTimeCallback DesignTimeCallback = null;

		public Conversion(ISite site)
		{
			m_site = site;
		}

		/// <summary>Sets the named property of the object from its string, by the property's TypeConverter.</summary>
		public void SetProperty(object o, string name, string value)
		{
			PropertyDescriptor pd = TypeDescriptor.GetProperties(o)[name];
			pd.SetValue(o, pd.Converter.ConvertFromInvariantString(value));
		}

		/// <summary>The ImageList of that name in the site's container, null without one.</summary>
		public ImageList GetImageList(string name)
		{
			if (m_site == null || m_site.Container == null) return null;
			foreach (IComponent component in m_site.Container.Components)
			{
				if (component is ImageList && component.Site != null && component.Site.Name == name)
					return (ImageList)component;
			}
			return null;
		}

		/// <summary>A size from its string, such as "16, 16".</summary>
		public static Size SizeFromString(string s)
		{
			return (Size)new SizeConverter().ConvertFromInvariantString(s);
		}
	}
}
