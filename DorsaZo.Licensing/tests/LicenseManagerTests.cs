/*
 * Runs LicenseManager against a real LicenseStore on its own temporary folder and registry key,
 * with a settable clock and an in-process message handler whose reply function a test can swap.
 * Manager() builds a fresh manager on every call, so state passes from one call to the next only
 * through the store. The default handler throws HttpRequestException, which the manager treats as
 * an unreachable server. Dispose removes the key and the folder.
 */
using System.Net;
using System.Net.Http;
using Microsoft.Win32;
using Xunit;

namespace DorsaZo.Licensing.Tests;

public sealed class LicenseManagerTests : IDisposable
{
    /// <summary>
    /// Fixed reference instant; every clock setting in the tests is an offset from it.
    /// </summary>
    private static readonly DateTimeOffset Start = new(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// A new GUID per instance keeps each test's files and registry key apart from every other
    /// test's.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "DorsaZoTests", Guid.NewGuid().ToString("N"));
    private readonly string _key = @"Software\DorsaZoTests\" + Guid.NewGuid().ToString("N");
    private readonly Clock _clock = new() { UtcNow = Start };
    private readonly LicenseStore _store;
    /// <summary>
    /// Throwing here sends SendAsync down its unreachable path, where the reply is null.
    /// </summary>
    private Func<HttpRequestMessage, HttpResponseMessage> _server = _ => throw new HttpRequestException("Connection refused");

    public LicenseManagerTests() => _store = new LicenseStore(_folder, _key);

    public void Dispose()
    {
        // Passing false keeps Dispose from throwing when a test never created the key.
        Registry.CurrentUser.DeleteSubKeyTree(_key, false);
        if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
    }

    /// <summary>
    /// InstanceName is set so the request never asks MachineIdentity for one; the handler answers
    /// every request, so nothing reaches the loopback address.
    /// </summary>
    private LicenseManager Manager() => new(
        new LicenseOptions { ProductName = "DorsaZo", InstanceName = "test-pc" }, _store, _clock,
        new HttpClient(new Server(request => _server(request))) { BaseAddress = new Uri("http://127.0.0.1:5080/") });

    /// <summary>
    /// A 403 reply whose JSON body has its own error, which SendAsync keeps; Result then reports
    /// the message "refused: X" as the error.
    /// </summary>
    private void Refuse(string error) => _server = _ => new HttpResponseMessage(HttpStatusCode.Forbidden)
    {
        Content = new StringContent($$"""{"error":"{{error}}","message":"refused: {{error}}"}""", System.Text.Encoding.UTF8, "application/json"),
    };

    [Fact]
    public void TrialStartsOnFirstLaunchAndExpiresAfterTrialLength()
    {
        var state = Manager().Evaluate();
        Assert.Equal(LicenseKind.Trial, state.Kind);
        // At the start instant the time left equals the trial length, and Math.Ceiling of its days
        // is asserted to be 14.
        Assert.Contains("14 days", state.StatusText);
        Assert.Equal(Start, _store.ReadTrialFile());
        Assert.Equal(Start, _store.ReadTrialRegistry());

        // At exactly start plus 14 days the time left is zero, and the `<= TimeSpan.Zero` test
        // already reports Expired.
        _clock.UtcNow = Start.AddDays(14);
        Assert.Equal(LicenseKind.Expired, Manager().Evaluate().Kind);
    }

    [Fact]
    public void DeletingOneCommitmentDoesNotRestartTheTrial()
    {
        Manager().Evaluate();
        // Only the file copy is removed. Evaluate takes the registry's start and writes it back to
        // the file, which is why the file reads Start again below.
        File.Delete(Path.Combine(_folder, "trial"));
        // Twenty days in, left = 14 − 20 = −6 days, so the trial is Expired.
        _clock.UtcNow = Start.AddDays(20);

        Assert.Equal(LicenseKind.Expired, Manager().Evaluate().Kind);
        Assert.Equal(Start, _store.ReadTrialFile());
    }

    [Fact]
    public void ClockSetBeforeTheTrialStartEndsTheTrial()
    {
        Manager().Evaluate();
        // One day before the start, the time left would be 15 days, but `now < start` ends the
        // trial anyway.
        _clock.UtcNow = Start.AddDays(-1);

        Assert.Equal(LicenseKind.Expired, Manager().Evaluate().Kind);
    }

    [Fact]
    public async Task RefusedOrUnreachableActivationFailsWithoutThrowingOrStoring()
    {
        // Under the default throwing handler the reply is null, so the result carries the "could
        // not be reached" text.
        var unreachable = await Manager().ActivateAsync("KEY");
        Assert.False(unreachable.Success);
        Assert.NotNull(unreachable.Error);

        Refuse("PRODUCT_MISMATCH");
        var refused = await Manager().ActivateAsync("KEY");
        Assert.False(refused.Success);
        Assert.Contains("PRODUCT_MISMATCH", refused.Error);
        // Nothing had been evaluated before, so Result's call to Evaluate starts the trial at
        // Start, and the refusal leaves no license stored.
        Assert.Equal(LicenseKind.Trial, refused.State.Kind);
        Assert.Null(_store.ReadLicense());
    }

    [Fact]
    public async Task RefusedVerificationGivesGraceUntilGracePeriodEnds()
    {
        Manager().Evaluate();
        // Written straight to the store with no failure time, so Evaluate reports Licensed without
        // any server call.
        _store.WriteLicense(new LicenseRecord("KEY", "instance-1", "DorsaZo", Start, null));
        Assert.Equal(LicenseKind.Licensed, Manager().Evaluate().Kind);

        // Unreachable changes nothing; a refusal starts the grace period, and a later one keeps its start.
        Assert.Equal(LicenseKind.Licensed, (await Manager().VerifyAsync()).State.Kind);
        Refuse("UNKNOWN_KEY");
        _clock.UtcNow = Start.AddDays(1);
        // The refusal at day 1 sets LastFailureUtc to Start+1d; now − failure = 0 is inside the
        // grace period.
        Assert.Equal(LicenseKind.Grace, (await Manager().VerifyAsync()).State.Kind);
        _clock.UtcNow = Start.AddDays(10);
        await Manager().VerifyAsync();
        // The refusal at day 10 keeps the first failure time through `LastFailureUtc ??
        // clock.UtcNow`.
        Assert.Equal(Start.AddDays(1), _store.ReadLicense()!.LastFailureUtc);

        _clock.UtcNow = Start.AddDays(15);
        // Fourteen days after the failure, grace no longer applies and Evaluate falls through to
        // the trial, which began at Start and is past its length.
        Assert.Equal(LicenseKind.Expired, Manager().Evaluate().Kind);
    }

    [Fact]
    public async Task DeactivationWithoutALicenseFails()
    {
        // With no stored license the manager returns at once without contacting the handler.
        var result = await Manager().DeactivateAsync();

        Assert.False(result.Success);
        Assert.NotNull(result.Error);
    }

    /// <summary>
    /// The clock the tests move by hand.
    /// </summary>
    private sealed class Clock : IClock
    {
        public DateTimeOffset UtcNow { get; set; }
    }

    private sealed class Server(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
    {
        /// <summary>
        /// answer runs synchronously, so an exception it throws reaches HttpClient and then the
        /// manager's catch.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(answer(request));
    }
}
