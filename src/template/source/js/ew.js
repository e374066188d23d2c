// Ask before a record is deleted
function ew_ConfirmDelete() {
	return confirm("Do you want to delete this record?");
}
