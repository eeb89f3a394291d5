/*
 * Tests helpers used when handling Exchange audit events: alias resolution of separated user
 * lists, the canonical-name event filter, and NamedResourceLock, whose lock names are matched
 * regardless of case.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ADCRLib.Exchange2010;
using Xunit;

public class ExchangeEventTests
{
	/// <summary>
	/// Separator used in user lists, fetched from StringTable through bzt.
	/// </summary>
	static string Sep = StringTable.bzt(638458072);

	static AALResult._Event Event(string cmdlet, string objectModified)
	{
		return new AALResult._Event { Cmdlet = cmdlet, ObjectModified = objectModified };
	}

	[Fact]
	public void AliasesResolveAndUnknownNamesStay()
	{
		AALResult._Event ev = Event("Set-DistributionGroup", "test.local/Groups/Sales");
		ev.UserNT4 = new AALResult._Event._UserNT4();
		ev.UserNT4.Users.Add(new AALResult._Event._UserFormat { Name = "test.local/users/ann", Value = @"TEST\ann" });

		// The canonical path differs in case from the stored alias, and the doubled separator
		// leaves an empty entry.
		string resolved = UserAliasResolver.ResolveNt4Aliases("test.local/Users/Ann" + Sep + Sep + "bob", ev);

		// The path has become the NT4 name, the empty entry is dropped and the unknown name is
		// kept; with no DN aliases the text comes back unchanged.
		Assert.Equal(@"TEST\ann" + Sep + "bob", resolved);
		Assert.Equal("x" + Sep + "y", UserAliasResolver.ResolveDnAliases("x" + Sep + "y", ev));
	}

	[Fact]
	public void CanonicalFilterKeepsOnlyCanonicalObjects()
	{
		List<AALResult._Event> events = new List<AALResult._Event> { Event("Set-Mailbox", "test.local/Users/Ann"), Event("Set-Mailbox", "Ann"), Event("Set-Mailbox", "CN=Ann,DC=test,DC=local") };

		// FilterEvents returns the events the filter drops: the plain name and the distinguished
		// name.
		List<AALResult._Event> dropped = TaskFilter.FilterEvents(events, new CanonicalNameFilter());

		Assert.Equal(new[] { "Ann", "CN=Ann,DC=test,DC=local" }, dropped.ConvertAll(e => e.ObjectModified).ToArray());
		// The input list still holds all three events.
		Assert.Equal(3, events.Count);
	}

	[Fact]
	public void WriteLockOfOneNameHoldsReadersUntilDisposed()
	{
		bool entered = false;
		Thread reader = new Thread(() =>
		{
			using (NamedResourceLock r = new NamedResourceLock("AAL-TEST-FOREST"))
			{
				r.EnterRead();
				entered = true;
			}
		});
		NamedResourceLock writer = new NamedResourceLock("aal-test-forest");
		writer.EnterWrite();
		reader.Start();
		// After 300 ms the reader is still blocked while the write lock is held; disposing the
		// writer lets it in within five seconds.
		Assert.False(reader.Join(300));
		writer.Dispose();
		Assert.True(reader.Join(5000));
		Assert.True(entered);
	}
}
