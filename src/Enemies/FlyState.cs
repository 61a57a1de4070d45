internal enum FlyState
{
	Resting,
	Raiding, //dang tan cong
	RaidEnd //da tan cong xong
}
