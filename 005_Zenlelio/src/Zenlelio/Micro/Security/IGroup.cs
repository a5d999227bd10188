/*
 * Describes a security group whose edits are tracked per field through IsDirty and State.
 */
using System;

namespace Zenlelio.Micro.Security
{
	public interface IGroup
	{
		string Description { get; set; }

		Guid Id { get; }

		bool IsDirty(string field);

		bool IsDeletable { get; set; }

		string Name { get; set; }

		string Sid { get; set; }

		State State { get; }
	}
}
