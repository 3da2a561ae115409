/*
 * Represents numbers of the form numerator/denominator · radicant^(radPower/root) with long parts,
 * kept in a reduced form. The constructors factor root-th powers out of the radicant: first with a
 * prime table, then with a 6k±1 search bounded by a time limit, then with a perfect-power test.
 * They finish by reducing both fractions. The static Create factories screen degenerate and
 * negative inputs, route roots 2 and 3 to IrrationalSqrt and IrrationalCubeRoot, and fall back to
 * IrrationalApproximate when a step overflows. Arithmetic methods combine like roots exactly and
 * rebuild results through these factories; other cases go to sums, to the other operand or to the
 * base class.
 */
using System;
using ComplexNumber;

namespace IrrationalNumber
{
	[Serializable]
	public class IrrationalNRoot : IrrationalTerm, IIrrationalRoot
	{
		/// <summary>
		/// The value is _numerator/_denominator · _radicant^(_radPower/_root); the simplifying
		/// constructors keep _denominator positive and reduce this fraction by its gcd.
		/// </summary>
		private long _numerator;

		private long _denominator;

		private long _root;

		/// <summary>
		/// Integer under the root; simplification divides out every factor found to the _root
		/// power.
		/// </summary>
		private long _radicant;

		/// <summary>
		/// Exponent on the radicant; after simplification it is at most _root and coprime with it.
		/// </summary>
		private long _radPower;

		/// <summary>
		/// Simplifying constructor for radPower 1. It moves root-th power factors of the radicant
		/// into the numerator, rewrites a radicant that is itself a perfect power, and then reduces
		/// both fractions. Checked numerator arithmetic in the prime pass can throw
		/// OverflowException, and the time check throws TimeoutException out of the constructor.
		/// </summary>
		protected IrrationalNRoot(long numerator, long denominator, long root, long radicant)
		{
			this._numerator = numerator;
			this._denominator = denominator;
			this._root = root;
			this._radicant = radicant;
			this._radPower = 1L;
			// The sign is moved onto the numerator so that Sign and ToString can read it there
			// alone.
			if (this._denominator < 0L)
			{
				this._numerator = checked(-1L * this._numerator);
				this._denominator = checked(-1L * this._denominator);
			}
			// Example: with root 3 and radicant 54, this pass finds 27 = 3^3, so the numerator is
			// tripled and the radicant becomes 2. The pass stops at the first prime whose power
			// overflows or exceeds the radicant.
			foreach (long prime in Irrational.primes)
			{
				long primePower = 0L;
				try
				{
					primePower = this.npow(prime);
				}
				catch (OverflowException)
				{
					break;
				}
				if (primePower > this._radicant)
				{
					break;
				}
				while (this._radicant % primePower == 0L)
				{
					this._numerator = checked(this._numerator * prime);
					this._radicant /= primePower;
				}
			}
			long firstCandidate = primemax;
			// Aligns the start to one below a multiple of 6, so candidate and candidate+2 walk
			// through the numbers 6k−1 and 6k+1, which contain every prime above 3; for example,
			// 100 would give 95.
			firstCandidate -= (firstCandidate + 1L) % 6L;
			// remaining is only a search bound: both loops strip each candidate from it
			// completely, so it keeps only factors not yet tried.
			long remaining = remove16BitFactors(this._radicant);
			// An OverflowException from the candidate arithmetic ends the search early, and
			// simplification continues with what was found.
			try
			{
				// Loops while candidate^(root+1) ≤ remaining. Below that bound, remaining cannot
				// hold a root-th prime power times another untried factor. So the only root-th
				// power still possible is remaining itself, which is tested after the loop.
				for (long candidate = firstCandidate; this.npowplus(candidate) <= remaining; candidate += 6L)
				{
					long candidatePower = this.npow(candidate);
					while (this._radicant % candidatePower == 0L)
					{
						this._numerator = checked(this._numerator * candidate);
						this._radicant /= candidatePower;
						remaining /= candidatePower;
					}
					// Leftover single factors leave only remaining, not the radicant, because they
					// stay under the root.
					while (remaining % candidate == 0L)
					{
						remaining /= candidate;
					}
					candidatePower = this.npow(candidate + 2L);
					while (this._radicant % candidatePower == 0L)
					{
						this._numerator = checked(this._numerator * (candidate + 2L));
						this._radicant /= candidatePower;
						remaining /= candidatePower;
					}
					while (remaining % (candidate + 2L) == 0L)
					{
						remaining /= candidate + 2L;
					}
					// The time limit is tested once per pair of candidates.
					if (TimeoutTimer.TimeExceeded(25))
					{
						throw new TimeoutException();
					}
				}
			}
			catch (OverflowException)
			{
			}
			// Rounding the floating-point root and confirming with exact npow catches remaining =
			// p^root for a large p. With root 2, 10201 gives 101, while 10403 rounds to 102 and
			// fails.
			long remainingRoot = (long)Math.Round(Math.Pow(remaining, 1.0 / root));
			if (this.npow(remainingRoot) == remaining)
			{
				this._numerator = checked(this._numerator * remainingRoot);
				this._radicant /= this.npow(remainingRoot);
			}
			// An IrrationalLn whose coefficient numerator k exceeds 1 is read as radicant =
			// exponent.numerator^k, so that base becomes the radicant and k becomes radPower.
			IrrationalLn radicantLn = IrrationalLn.Create(1L, 1L, this._radicant, 1L) as IrrationalLn;
			if (radicantLn != null && radicantLn.coefficient.numerator > 1L)
			{
				this._radPower = radicantLn.coefficient.numerator;
				this._radicant = radicantLn.exponent.numerator;
			}
			// Moves whole powers outside; for example, root 3 with radicant 2 and radPower 4
			// doubles the numerator and leaves radPower 1.
			while (this._radPower > this._root)
			{
				this._radPower -= this._root;
				this._numerator = checked(this._numerator * this._radicant);
			}
			// Final reductions; for example, root 4, radicant 2, radPower 2 becomes root 2,
			// radPower 1, that is √2.
			long gcd = Irrational.get_gcd(this._numerator, this._denominator);
			this._numerator /= gcd;
			this._denominator /= gcd;
			gcd = Irrational.get_gcd(this._radPower, this._root);
			this._radPower /= gcd;
			this._root /= gcd;
		}

		/// <summary>
		/// With alreadyOptimized the parts are stored unchanged; in this code that path is used
		/// only with radicant, root and radPower taken from an already simplified object. Otherwise
		/// it runs the same extraction as the single-power constructor, adjusted for radPower.
		/// </summary>
		protected IrrationalNRoot(long numerator, long denominator, long root, long radicant, long radPower, bool alreadyOptimized)
		{
			if (alreadyOptimized)
			{
				this._numerator = numerator;
				this._denominator = denominator;
				this._root = root;
				this._radicant = radicant;
				this._radPower = radPower;
				return;
			}
			this._numerator = numerator;
			this._denominator = denominator;
			this._root = root;
			this._radicant = radicant;
			this._radPower = radPower;
			// Reducing radPower/root first keeps npow on the smallest root; for example, 6^(2/4)
			// becomes 6^(1/2).
			long gcd = Irrational.get_gcd(this._radPower, this._root);
			this._radPower /= gcd;
			this._root /= gcd;
			if (this._denominator < 0L)
			{
				this._numerator = checked(-1L * this._numerator);
				this._denominator = checked(-1L * this._denominator);
			}
			foreach (long prime in Irrational.primes)
			{
				long primePower = 0L;
				try
				{
					primePower = this.npow(prime);
				}
				catch (OverflowException)
				{
					break;
				}
				if (primePower > this._radicant)
				{
					break;
				}
				while (this._radicant % primePower == 0L)
				{
					// Each extracted p^root under the exponent radPower/root leaves p^radPower
					// outside, so the numerator is multiplied by p^radPower rather than by p.
					this._numerator = checked(this._numerator * Irrational.npow(prime, this._radPower));
					this._radicant /= primePower;
				}
			}
			long firstCandidate = primemax;
			firstCandidate -= (firstCandidate + 1L) % 6L;
			long remaining = remove16BitFactors(this._radicant);
			try
			{
				for (long candidate = firstCandidate; this.npowplus(candidate) <= remaining; candidate += 6L)
				{
					long candidatePower = this.npow(candidate);
					while (this._radicant % candidatePower == 0L)
					{
						this._numerator = checked(this._numerator * Irrational.npow(candidate, this._radPower));
						this._radicant /= candidatePower;
						remaining /= candidatePower;
					}
					while (remaining % candidate == 0L)
					{
						remaining /= candidate;
					}
					candidatePower = this.npow(candidate + 2L);
					while (this._radicant % candidatePower == 0L)
					{
						this._numerator = checked(this._numerator * Irrational.npow(candidate + 2L, this._radPower));
						this._radicant /= candidatePower;
						remaining /= candidatePower;
					}
					while (remaining % (candidate + 2L) == 0L)
					{
						remaining /= candidate + 2L;
					}
					if (TimeoutTimer.TimeExceeded(25))
					{
						throw new TimeoutException();
					}
				}
			}
			catch (OverflowException)
			{
			}
			long remainingRoot = (long)Math.Round(Math.Pow(remaining, 1.0 / root));
			if (this.npow(remainingRoot) == remaining)
			{
				this._numerator = checked(this._numerator * Irrational.npow(remainingRoot, this._radPower));
				this._radicant /= this.npow(remainingRoot);
			}
			IrrationalLn radicantLn = IrrationalLn.Create(1L, 1L, this._radicant, 1L) as IrrationalLn;
			if (radicantLn != null && radicantLn.coefficient.numerator > 1L)
			{
				// The powers compose here: (base^k)^radPower gives the exponent radPower·k.
				this._radPower = checked(this._radPower * radicantLn.coefficient.numerator);
				this._radicant = radicantLn.exponent.numerator;
			}
			while (this._radPower > this._root)
			{
				this._radPower -= this._root;
				this._numerator = checked(this._numerator * this._radicant);
			}
			gcd = Irrational.get_gcd(this._numerator, this._denominator);
			this._numerator /= gcd;
			this._denominator /= gcd;
			gcd = Irrational.get_gcd(this._radPower, this._root);
			this._radPower /= gcd;
			this._root /= gcd;
		}

		/// <summary>
		/// Main factory for numerator/denominator·radicant^(1/root). It handles degenerate input
		/// first, rewrites negative roots as an inverse and hands roots 2 and 3 to their
		/// subclasses. It uses IrrationalLn to spot a perfect-power radicant so the root can be
		/// lowered before building. Every OverflowException, including those thrown on purpose
		/// below, ends in a double approximation.
		/// </summary>
		public new static Irrational Create(long numerator, long denominator, long root, long radicant)
		{
			if (denominator == 0L || root == 0L)
			{
				return Irrational.NaN;
			}
			if (numerator == 0L)
			{
				return Irrational.Zero;
			}
			if (radicant == 1L)
			{
				return IrrationalRational.Create(numerator, denominator);
			}
			if (radicant == 0L)
			{
				return Irrational.Zero;
			}
			// Negative radicants use Complex.Pow with exponent 1/root, so the principal complex
			// root is returned, scaled by the coefficient.
			if (radicant < 0L)
			{
				Complex left = new Complex(IrrationalInteger.Create(radicant), Irrational.Zero);
				Complex right = new Complex(IrrationalRational.Create(1L, root), Irrational.Zero);
				Complex complex = Complex.Pow(left, right);
				return IrrationalComplex.Create(complex.Real, complex.Imaginary) * IrrationalRational.Create(numerator, denominator);
			}
			try
			{
				// c·r^(1/−n) equals 1/((1/c)·r^(1/n)), hence numerator and denominator swap before
				// Invert.
				if (root < 0L)
				{
					return IrrationalNRoot.Create(denominator, numerator, checked(0L - root), radicant).Invert();
				}
				if (root == 2L)
				{
					return IrrationalSqrt.Create(numerator, denominator, radicant);
				}
				if (root == 3L)
				{
					return IrrationalCubeRoot.Create(numerator, denominator, radicant);
				}
				Irrational lnOfRadical = IrrationalLn.Create(1L, root, radicant, 1L);
				// An approximate or complex logarithm means there is no exact form, so the
				// overflow path builds the double.
				if (lnOfRadical is IrrationalApproximate || lnOfRadical is IrrationalComplex)
				{
					throw new OverflowException();
				}
				if (!(lnOfRadical is IrrationalLn))
				{
					return lnOfRadical.Exp();
				}
				IIrrationalRational coefficient = ((IrrationalLn)lnOfRadical).coefficient;
				// If the logarithm comes back as (a/b)·ln x with b ≠ root, then radicant^(1/root)
				// = x^(a/b). The call restarts with root b and radicant x^a; npow there may
				// overflow into the approximation.
				if (coefficient.denominator != root)
				{
					return IrrationalNRoot.Create(numerator, denominator, coefficient.denominator, Irrational.npow(((IrrationalLn)lnOfRadical).exponent.numerator, coefficient.numerator));
				}
				IrrationalNRoot irrationalNRoot = new IrrationalNRoot(numerator, denominator, root, radicant);
				// A radicant reduced to 1 means the root came out exact, so only the rational
				// coefficient remains.
				if (irrationalNRoot.radicant.integer != 1L)
				{
					return irrationalNRoot;
				}
				return IrrationalRational.Create(irrationalNRoot._numerator, irrationalNRoot._denominator);
			}
			catch (OverflowException)
			{
			}
			// Overflow fallback: numerator·radicant^(1/root)/denominator in double precision.
			return IrrationalApproximate.Create(numerator * Math.Pow(radicant, 1.0 / root) / denominator);
		}

		/// <summary>
		/// Same pipeline for radicant^(radPower/root); a zero radPower or radicant 1 leaves just
		/// the rational coefficient.
		/// </summary>
		public new static Irrational Create(long numerator, long denominator, long root, long radicant, long radPower)
		{
			if (denominator == 0L || root == 0L)
			{
				return Irrational.NaN;
			}
			if (numerator == 0L)
			{
				return Irrational.Zero;
			}
			if (radPower == 0L)
			{
				return IrrationalRational.Create(numerator, denominator);
			}
			if (radicant == 1L)
			{
				return IrrationalRational.Create(numerator, denominator);
			}
			if (radicant == 0L)
			{
				return Irrational.Zero;
			}
			if (radicant < 0L)
			{
				Complex left = new Complex(IrrationalInteger.Create(radicant), Irrational.Zero);
				Complex right = new Complex(IrrationalRational.Create(radPower, root), Irrational.Zero);
				Complex complex = Complex.Pow(left, right);
				return IrrationalComplex.Create(complex.Real, complex.Imaginary) * IrrationalRational.Create(numerator, denominator);
			}
			try
			{
				// Two negative signs cancel in radPower/root, so both are made positive; a single
				// negative sign goes through the inverse instead.
				if (root < 0L && radPower < 0L)
				{
					root = checked(0L - root);
					radPower = checked(0L - radPower);
				}
				if (root < 0L)
				{
					return IrrationalNRoot.Create(denominator, numerator, checked(0L - root), radicant, radPower).Invert();
				}
				if (radPower < 0L)
				{
					return IrrationalNRoot.Create(denominator, numerator, root, radicant, checked(0L - radPower)).Invert();
				}
				if (root == 2L)
				{
					return IrrationalSqrt.Create(numerator, denominator, radicant, radPower);
				}
				if (root == 3L)
				{
					return IrrationalCubeRoot.Create(numerator, denominator, radicant, radPower);
				}
				// The logarithm coefficient here is radPower/root, so a perfect-power radicant can
				// lower the root in the same way as in the single-power factory.
				Irrational lnOfRadical = IrrationalLn.Create(radPower, root, radicant, 1L);
				if (lnOfRadical is IrrationalApproximate || lnOfRadical is IrrationalComplex)
				{
					throw new OverflowException();
				}
				if (!(lnOfRadical is IrrationalLn))
				{
					return lnOfRadical.Exp();
				}
				IIrrationalRational coefficient = ((IrrationalLn)lnOfRadical).coefficient;
				if (coefficient.denominator != root)
				{
					return IrrationalNRoot.Create(numerator, denominator, coefficient.denominator, ((IrrationalLn)lnOfRadical).exponent.numerator, coefficient.numerator);
				}
				IrrationalNRoot irrationalNRoot = new IrrationalNRoot(numerator, denominator, root, radicant, radPower, false);
				if (irrationalNRoot.radicant.integer != 1L)
				{
					return irrationalNRoot;
				}
				return IrrationalRational.Create(irrationalNRoot._numerator, irrationalNRoot._denominator);
			}
			catch (OverflowException)
			{
			}
			return IrrationalApproximate.Create(numerator * Math.Pow(radicant, (double)radPower / root) / denominator);
		}

		/// <summary>
		/// Rebuilds a root whose radicant, root and radPower are already simplified and whose
		/// coefficient alone changed. Roots 2 and 3 still go to their subclass factories, which
		/// re-run simplification, so the returned type matches. Other roots are constructed without
		/// any factoring.
		/// </summary>
		private new static Irrational Create(long numerator, long denominator, long root, long radicant, long radPower, bool alreadyOptimized)
		{
			if (!alreadyOptimized)
			{
				return IrrationalNRoot.Create(numerator, denominator, root, radicant, radPower);
			}
			if (root == 2L)
			{
				return IrrationalSqrt.Create(numerator, denominator, radicant, radPower);
			}
			if (root == 3L)
			{
				return IrrationalCubeRoot.Create(numerator, denominator, radicant, radPower);
			}
			return new IrrationalNRoot(numerator, denominator, root, radicant, radPower, true);
		}

		/// <summary>
		/// x^root via Irrational.npow; the constructors treat an OverflowException from it as the
		/// end of a search.
		/// </summary>
		protected long npow(long x)
		{
			return Irrational.npow(x, this._root);
		}

		/// <summary>
		/// x^(root+1) with a checked multiply, used as the constructors' search bound.
		/// </summary>
		protected long npowplus(long x)
		{
			return checked(x * this.npow(x));
		}

		public IIrrationalRational coefficient
		{
			get
			{
				return IrrationalRational.Create(this._numerator, this._denominator) as IIrrationalRational;
			}
		}

		public IIrrationalInteger radicant
		{
			get
			{
				return IrrationalInteger.Create(this._radicant) as IIrrationalInteger;
			}
		}

		public IIrrationalInteger radPow
		{
			get
			{
				return IrrationalInteger.Create(this._radPower) as IIrrationalInteger;
			}
		}

		/// <summary>
		/// radicant^radPower as an exact integer when it fits in a long, otherwise computed through
		/// Pow on Irrational values.
		/// </summary>
		public IIrrational radicantToPow
		{
			get
			{
				IIrrational result;
				try
				{
					result = IrrationalInteger.Create(Irrational.npow(this._radicant, this._radPower));
				}
				catch (OverflowException)
				{
					result = IrrationalInteger.Create(this._radicant).Pow(IrrationalInteger.Create(this._radPower));
				}
				return result;
			}
		}

		public long root
		{
			get
			{
				return this._root;
			}
		}

		/// <summary>
		/// Double evaluation of the whole value; for example, 2·3^(1/2)/5 ≈ 0.6928.
		/// </summary>
		public override double approximate
		{
			get
			{
				return this._numerator * Math.Pow(this._radicant, (double)this._radPower / this._root) / this._denominator;
			}
		}

		/// <summary>
		/// Like roots (same root, radicant and radPower) combine by adding coefficients: a/b + c/d
		/// = (ad+cb)/bd, so √2 + 3√2 gives 4√2. Unlike terms become an IrrationalSum, and any
		/// overflow gives the sum of the approximations.
		/// </summary>
		public override Irrational Add(Irrational value)
		{
			try
			{
				IIrrationalRoot irrationalRoot = value as IIrrationalRoot;
				if (irrationalRoot != null)
				{
					if (this._root == irrationalRoot.root && this._radicant == irrationalRoot.radicant.integer && this._radPower == irrationalRoot.radPow.integer)
					{
						IIrrationalRational irrationalRational = checked(IrrationalRational.Create(this._numerator * irrationalRoot.coefficient.denominator + irrationalRoot.coefficient.numerator * this._denominator, this._denominator * irrationalRoot.coefficient.denominator)) as IIrrationalRational;
						// A coefficient sum that does not come back as a rational is treated as
						// overflow.
						if (irrationalRational == null)
						{
							throw new OverflowException();
						}
						if (irrationalRational.numerator == 0L)
						{
							return Irrational.Zero;
						}
						return IrrationalNRoot.Create(irrationalRational.numerator, irrationalRational.denominator, this._root, this._radicant, this._radPower, true);
					}
					else if (irrationalRoot.coefficient.numerator == 0L)
					{
						// Another root with a zero coefficient adds nothing.
						return this;
					}
				}
			}
			catch (OverflowException)
			{
				return IrrationalApproximate.Create(this.approximate + value.approximate);
			}
			return IrrationalSum.Create(this, value);
		}

		/// <summary>
		/// Roots are divided by multiplying with their inverse here; other types are inverted, and
		/// their own Multiply does the work.
		/// </summary>
		public override Irrational Divide(Irrational value)
		{
			if (value is IIrrationalRoot)
			{
				return this.Multiply(value.Invert());
			}
			return value.Invert().Multiply(this);
		}

		/// <summary>
		/// 1/(c·r^(p/n)) is rewritten as (1/(c·r^p))·r^(p(n−1)/n) so the exponent stays positive;
		/// for example, 1/√2 becomes √2/2.
		/// </summary>
		public override Irrational Invert()
		{
			Irrational result;
			try
			{
				long denominator = checked(Irrational.npow(this._radicant, this._radPower) * this._numerator);
				result = IrrationalNRoot.Create(this._denominator, denominator, this._root, this._radicant, this._radPower * (this._root - 1L));
			}
			catch (OverflowException)
			{
				result = IrrationalApproximate.Create(1.0 / this.approximate);
			}
			return result;
		}

		/// <summary>
		/// When this^root is rational and the value is positive, ln(this) = (1/root)·ln(this^root),
		/// built as an IrrationalLn; otherwise the base class handles it.
		/// </summary>
		public override Irrational Log()
		{
			IIrrationalRational irrationalRational;
			if ((irrationalRational = (this.Pow(IrrationalInteger.Create(this.root)) as IIrrationalRational)) != null && this.approximate > 0.0)
			{
				return IrrationalLn.Create(1L, this.root, irrationalRational.numerator, irrationalRational.denominator);
			}
			return base.Log();
		}

		/// <summary>
		/// Same identity for a positive integer base, producing an IrrationalLog.
		/// </summary>
		public override Irrational Log(Irrational Base)
		{
			IIrrationalRational irrationalRational = this.Pow(IrrationalInteger.Create(this.root)) as IIrrationalRational;
			IIrrationalInteger irrationalInteger = Base as IIrrationalInteger;
			if (irrationalRational != null && irrationalInteger != null && this.approximate > 0.0 && irrationalInteger.integer > 0L)
			{
				return IrrationalLog.Create(1L, this.root, irrationalRational.numerator, irrationalRational.denominator, irrationalInteger.integer);
			}
			return base.Log(Base);
		}

		public override Irrational Log10()
		{
			IIrrationalRational irrationalRational;
			if ((irrationalRational = (this.Pow(IrrationalInteger.Create(this.root)) as IIrrationalRational)) != null && this.approximate > 0.0)
			{
				return IrrationalLog.Create(1L, this.root, irrationalRational.numerator, irrationalRational.denominator, 10L);
			}
			return base.Log10();
		}

		/// <summary>
		/// Rational factors only change the coefficient. Two roots are brought to a common root L =
		/// lcm of both roots, each radicant is raised to radPower·L/root, and the factory
		/// simplifies the result; for example, √2·∛2 becomes the 6th root of 2^3·2^2 = 32. Other
		/// types multiply themselves, and overflow gives a double product.
		/// </summary>
		public override Irrational Multiply(Irrational value)
		{
			if (value == Irrational.Zero)
			{
				return Irrational.Zero;
			}
			try
			{
				if (value is IIrrationalRational)
				{
					IIrrationalRational irrationalRational;
					// If coefficient·value is not rational, the code goes on to the root case and
					// then the fallback.
					if ((irrationalRational = (((Irrational)this.coefficient * value) as IIrrationalRational)) != null)
					{
						return IrrationalNRoot.Create(irrationalRational.numerator, irrationalRational.denominator, this._root, this._radicant, this._radPower, true);
					}
				}
				IIrrationalRoot irrationalRoot = value as IIrrationalRoot;
				if (irrationalRoot != null)
				{
					long numerator = checked(this._numerator * irrationalRoot.coefficient.numerator);
					long denominator = checked(this._denominator * irrationalRoot.coefficient.denominator);
					IrrationalInteger lcm = IrrationalInteger.Create(this._root).LCM(IrrationalInteger.Create(irrationalRoot.root)) as IrrationalInteger;
					if (lcm == null)
					{
						throw new OverflowException();
					}
					long commonRoot = lcm.integer;
					long combinedRadicant = checked(Irrational.npow(this._radicant, this._radPower * commonRoot / this._root) * Irrational.npow(irrationalRoot.radicant.integer, irrationalRoot.radPow.integer * commonRoot / irrationalRoot.root));
					return IrrationalNRoot.Create(numerator, denominator, commonRoot, combinedRadicant);
				}
			}
			catch (OverflowException)
			{
				return IrrationalApproximate.Create(this.approximate * value.approximate);
			}
			return value.Multiply(this);
		}

		/// <summary>
		/// Only the coefficient sign flips; the numerator negation is checked.
		/// </summary>
		public override Irrational Negate()
		{
			return IrrationalNRoot.Create(checked(0L - this._numerator), this._denominator, this._root, this._radicant, this._radPower, true);
		}

		/// <summary>
		/// For a rational exponent p/q, (c·r^(k/n))^(p/q) = c^(p/q)·r^(kp/(nq)). A rational c^(p/q)
		/// makes the result one root of r^(kp); for example, (2√3)^2 becomes 4·√9, which the
		/// factory reduces to 12. An irrational c^(p/q) is multiplied by a separate root with
		/// coefficient 1. Other exponents, or overflow, go to the base Pow.
		/// </summary>
		public override Irrational Pow(Irrational value)
		{
			try
			{
				if (value is IIrrationalRational)
				{
					Irrational coefficientPower = this.coefficient.Pow(value);
					IIrrationalRational irrationalRational;
					if ((irrationalRational = (coefficientPower as IIrrationalRational)) != null)
					{
						long newRadPower = checked(this._radPower * ((IIrrationalRational)value).numerator);
						if (newRadPower >= 0L)
						{
							return IrrationalNRoot.Create(irrationalRational.numerator, irrationalRational.denominator, this._root * ((IIrrationalRational)value).denominator, Irrational.npow(this._radicant, newRadPower));
						}
						// A negative power uses the inverse form, with numerator and denominator
						// swapped.
						return IrrationalNRoot.Create(irrationalRational.denominator, irrationalRational.numerator, this._root * ((IIrrationalRational)value).denominator, Irrational.npow(this._radicant, checked(0L - newRadPower))).Invert();
					}
					else if (coefficientPower is IIrrationalRoot)
					{
						Irrational right = null;
						long newRadPower = checked(this._radPower * ((IIrrationalRational)value).numerator);
						if (newRadPower >= 0L)
						{
							right = IrrationalNRoot.Create(1L, 1L, this._root * ((IIrrationalRational)value).denominator, this._radicant, newRadPower);
						}
						else
						{
							right = IrrationalNRoot.Create(1L, 1L, this._root * ((IIrrationalRational)value).denominator, this._radicant, checked(0L - newRadPower)).Invert();
						}
						return coefficientPower * right;
					}
				}
			}
			catch (OverflowException)
			{
			}
			return base.Pow(value);
		}

		/// <summary>
		/// Reads the sign from the numerator alone, relying on the positive denominator kept by the
		/// simplifying constructors.
		/// </summary>
		public override Irrational Sign()
		{
			if (this._numerator < 0L)
			{
				return Irrational.NegativeOne;
			}
			return Irrational.One;
		}

		/// <summary>
		/// Subtraction is addition of the negated value, so like roots still combine.
		/// </summary>
		public override Irrational Subtract(Irrational value)
		{
			return this.Add(-value);
		}

		/// <summary>
		/// A coefficient of ±1 prints as nothing or a leading minus. With radPower 1 the index is
		/// printed in superscript, so numerator 2, denominator 7, root 5, radicant 3 prints
		/// 2*⁵√3/7; other powers print r^(p/n).
		/// </summary>
		public override string ToString()
		{
			string text = "";
			if (this._numerator == -1L)
			{
				text += "-";
			}
			else if (this._numerator == 1L)
			{
				text ??= "";
			}
			else
			{
				text = text + this._numerator.ToString() + "*";
			}
			if (this._radPower != 1L)
			{
				text = string.Concat(new string[]
				{
					text,
					this._radicant.ToString(),
					"^(",
					this._radPower.ToString(),
					"/",
					this._root.ToString(),
					")"
				});
			}
			else
			{
				text = text + this._root.ToString().Replace('0', '⁰').Replace('1', '¹').Replace('2', '²').Replace('3', '³').Replace('4', '⁴').Replace('5', '⁵').Replace('6', '⁶').Replace('7', '⁷').Replace('8', '⁸').Replace('9', '⁹') + "√" + this._radicant.ToString();
			}
			if (this._denominator != 1L)
			{
				text = text + "/" + this._denominator.ToString();
			}
			return text;
		}
	}
}
