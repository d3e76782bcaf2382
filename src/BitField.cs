/// <summary>
/// A set of up to 32 flags, indexed by bit number.
/// </summary>
public class BitField {
	int bits;

	public void InitBits(bool state){
		bits = state ? ~0 : 0;
	}

	/// <summary>
	/// forceOnly leaves that bit alone set; otherwise it is added to the others.
	/// </summary>
	public void SetBit(int bit, bool forceOnly){
		if(forceOnly) bits = 1 << bit;
		else bits |= 1 << bit;
	}

	public bool CheckBit(int bit){
		return (bits & (1 << bit)) != 0;
	}

	/// <summary>
	/// True when that bit is set and no other.
	/// </summary>
	public bool CheckBitExclusive(int bit){
		return bits == 1 << bit;
	}

	public void ClearBit(int bit){
		bits &= ~(1 << bit);
	}
}
